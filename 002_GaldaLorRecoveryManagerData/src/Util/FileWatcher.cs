using System;
using System.IO;

namespace GaldaLor.RecoveryManager.Util
{
    /// <summary>
    /// Watches one file and raises FileChanged when it is created, changed or replaced. The
    /// folder is created on Start when it does not exist yet.
    /// </summary>
    public class FileWatcher
    {
        private readonly FileSystemWatcher _watcher;
        private readonly string _directory;

        public event EventHandler FileChanged;

        public FileWatcher(string filename, bool enableRaisingEvents)
        {
            _directory = Path.GetDirectoryName(Path.GetFullPath(filename));
            _watcher = new FileSystemWatcher
            {
                Filter = Path.GetFileName(filename),
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.CreationTime
            };
            _watcher.Changed += OnChanged;
            _watcher.Created += OnChanged;
            _watcher.Renamed += OnChanged;
            EnableRaisingEvents = enableRaisingEvents;
        }

        public bool EnableRaisingEvents { get; set; }

        public void Start()
        {
            Directory.CreateDirectory(_directory);
            _watcher.Path = _directory;
            _watcher.EnableRaisingEvents = true;
            EnableRaisingEvents = true;
        }

        public void Stop()
        {
            EnableRaisingEvents = false;
            _watcher.EnableRaisingEvents = false;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            var handler = FileChanged;
            if (EnableRaisingEvents && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
