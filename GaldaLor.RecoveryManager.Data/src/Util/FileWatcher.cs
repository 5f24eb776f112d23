/*
 * Tells subscribers when one file is written, created or renamed into place by wrapping a
 * FileSystemWatcher filtered to that file's name in its folder. The inner watcher starts only the
 * first time EnableRaisingEvents becomes true, through the constructor or Start. Setting it false
 * afterwards only mutes FileChanged, while Stop also halts the inner watcher.
 */
using System;
using System.IO;

namespace GaldaLor.RecoveryManager.Util
{
    /// <summary>
    /// Watches one file and raises FileChanged when it is created, changed or replaced, while
    /// EnableRaisingEvents is on.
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

        /// <summary>
        /// Gates the event; turning it on also starts watching, creating the folder when it is
        /// missing.
        /// </summary>
        public bool EnableRaisingEvents
        {
            get { return _enableRaisingEvents; }
            set
            {
                // Path is set only here, after the folder is created, because FileSystemWatcher
                // rejects a folder that does not exist.
                if (value && !_watcher.EnableRaisingEvents)
                {
                    Directory.CreateDirectory(_directory);
                    _watcher.Path = _directory;
                    _watcher.EnableRaisingEvents = true;
                }
                _enableRaisingEvents = value;
            }
        }
        private bool _enableRaisingEvents;

        public void Start()
        {
            EnableRaisingEvents = true;
        }

        public void Stop()
        {
            _enableRaisingEvents = false;
            _watcher.EnableRaisingEvents = false;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // The delegate is copied so that a handler removed between the check and the call
            // cannot leave it null.
            var handler = FileChanged;
            if (_enableRaisingEvents && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
