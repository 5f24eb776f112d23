/*
 * Keeps recovery work items as JSON files, one per item, in a directory under CifsShare, with each
 * file named by the item's Id. QueuePath is rebuilt from CifsShare on every access, so CifsShare
 * has to be set before any other member is used. SaveWorkItem creates the directory when it is
 * missing and then writes the item. GetWorkItems and GetWorkItem read the files back, and Clear
 * deletes them.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.Service
{
    public class FileSystemQueue : IStorageCenterQueue
    {
        /// <summary>
        /// Fixed last path segment of QueuePath.
        /// </summary>
        private const string RECOVERY_QUEUE_ID = @"3f90fe92-b72b-40e9-89e5-ddb681a9dfcc";

        private ServiceConfiguration Config;

        public string CifsShare { get; set; }

        public FileSystemQueue(ServiceConfiguration config)
        {
            Config = config;
        }

        public void Clear()
        {
            var directoryInfo = new DirectoryInfo(QueuePath);
            // GetFiles returns only top-level files, so any subdirectories are left in place.
            foreach(var file in directoryInfo.GetFiles())
            {
                file.Delete();
            }
        }

        public IList<RecoveryQueueWorkItem> GetWorkItems()
        {
            var items = new List<RecoveryQueueWorkItem>();
            // Every file in the directory is deserialized, so one file that is not valid JSON
            // makes JsonConvert throw and fails the whole call.
            var files = Directory.GetFiles(QueuePath);
            foreach(var file in files)
            {
                var json = File.ReadAllText(file);
                var item = JsonConvert.DeserializeObject<RecoveryQueueWorkItem>(json);
                items.Add(item);
            }
            
            return items;
        }

        public RecoveryQueueWorkItem GetWorkItem(string id)
        {
            // The id is used as the file name as it stands, with no extension added.
            var path = Path.Combine(QueuePath, id);
            var json = File.ReadAllText(path);
            var item = JsonConvert.DeserializeObject<RecoveryQueueWorkItem>(json);

            return item;
        }

        public string QueuePath
        {
            get
            {
                // For example, with CifsShare `\\host\share` this gives `\\host\share\Queue\`
                // followed by the constant.
                return Path.Combine(CifsShare, @"Queue", RECOVERY_QUEUE_ID);
            }
        }

        public bool SaveWorkItem(RecoveryQueueWorkItem item)
        {
            this.Log().Info("saving work item {0}", item.Id);

            var path = Path.Combine(QueuePath, item.Id);
            var json = JsonConvert.SerializeObject(item);

            // File.WriteAllText does not create missing directories, so the queue directory is
            // ensured first.
            this.CreateRecoveryQueue();

            // Replaces any existing file for the same Id, which is how lock and result updates are
            // stored.
            File.WriteAllText(path, json);
            // Always true here; a failed write surfaces as an exception instead.
            return true;
        }

        public bool DetectRecoveryQueue()
        {
            return Directory.Exists(QueuePath);
        }

        public bool CreateRecoveryQueue()
        {
            if(!this.DetectRecoveryQueue())
            {
                // CreateDirectory also creates any missing parents, such as the Queue folder.
                Directory.CreateDirectory(QueuePath);
            }

            return true;
        }
    }
}
