/*
 * Describes one recovery work item exchanged as JSON. The DataBlob string is parsed into Blob on
 * set and rendered back on get. The two path properties are built from Blob fields under a
 * persistentstorage root.
 */
namespace GaldaLor.RecoveryManager.Data.Service
{
    public class RecoveryQueueWorkItem
    {
        public string Id { get; set; }
        public string Operation { get; set; }
        public string CreateTimestamp { get; set; }
        public string LockTimestamp { get; set; }
        public string LockServerId { get; set; }
        public string UserId { get; set; }
        public int ErrorCode { get; set; }
        public string RetryTimestamp { get; set; }
        public int Version { get; set; }

        /// <summary>
        /// Getter calls Blob.ToString(), so reading it while Blob is null throws. Setter replaces
        /// Blob with a newly parsed DataBlob.
        /// </summary>
        public string DataBlob
        {
            get
            {
                return Blob.ToString();
            }
            set
            {
                this.Blob = new DataBlob(value);
            }
        }

        /// <summary>
        /// JsonIgnore keeps this derived path out of serialized output.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string SourceFilePath
        {
            get
            {
                return GaldaLor.RecoveryManager.Util.PathUtil.PathCombine(
                    "persistentstorage",
                    Blob.Bp,
                    Blob.AccountId,
                    Blob.SourceFilepath
                );
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string DestFilePath
        {
            get
            {
                return GaldaLor.RecoveryManager.Util.PathUtil.PathCombine(
                    "persistentstorage",
                    Blob.Bp,
                    Blob.AccountId,
                    Blob.TargetFilepath
                );
            }
        }

        /// <summary>
        /// Excluded from JSON because the DataBlob string property already carries its content.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DataBlob Blob
        {
            get;
            set;
        }
    }
}
