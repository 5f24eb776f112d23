namespace GaldaLor.RecoveryManager.DataONTAP
{
    /// <summary>
    /// Specifies an object that can create snapshots
    /// </summary>
    public interface ISnapshot
    {
        /// <summary>
        /// Creates a snapshot for the specified volume.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <param name="vserver">The vserver.</param>
        /// <returns></returns>
        string CreateSnapshot(string volume, string vserver = null);
    }
}
