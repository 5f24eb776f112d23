/*
 * Shows the service log file in a view and reloads it when a FileWatcher reports a change, but
 * only while the view is visible. SaveLogsZip writes host and controller info files into the log
 * directory and then zips that whole directory to a path the user picks. Config must be assigned
 * before SaveLogsZip is called, because it reads the connections there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ionic.Zip;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.DataONTAP;
using GaldaLor.RecoveryManager.Log;
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Config.View.Logs
{
    public class LogsPresenter : IShowView, IHideView, IServiceConfigSetter
    {
        private const int FILE_OPEN_RETRY_COUNT = 5;

        private readonly String ServiceLogFilename = ServiceConfiguration.SERVICE_LOG_FILE;
        private readonly FileWatcher Watcher;
        private readonly ILogsView View;

        public LogsPresenter(ILogsView view)
        {
            this.View = view;
            // The handler is attached once here, but events stay off until ShowView enables them.
            Watcher = new FileWatcher(ServiceLogFilename, false);
            Watcher.FileChanged += WatcherOnFileChanged;
        }

        public ServiceConfiguration Config { get; set; }

        private void WatcherOnFileChanged(object sender, EventArgs e)
        {
            // This returns before the try block, so the watcher's enabled state is left as it was.
            if (!File.Exists(ServiceLogFilename))
            {
                String message = String.Format("Log file does not exist: {0}", ServiceLogFilename);
                View.UpdateLogText(message);
                return;
            }

            FileStream fs = null;
            try
            {
                // Turned off while the file is read so that changes during the read raise no
                // nested events. The finally block turns it back on.
                Watcher.EnableRaisingEvents = false;

                // Try to open the service log file; but don't let it bomb the app if we can't access it
                for (int i = 0; i < FILE_OPEN_RETRY_COUNT; i++)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the file open while the service still has it
                        // open for writing.
                        fs = File.Open(ServiceLogFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        break;
                    }
                    catch (Exception)
                    {
                        this.Log().Info("Unable to open log file {0}", ServiceLogFilename);
                        // The 100 ms pause happens only between attempts, so five failures wait
                        // four times, 400 ms in total.
                        if (i < FILE_OPEN_RETRY_COUNT - 1)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }

                // After every attempt fails, the error is logged and the view keeps its previous
                // text.
                if (fs == null)
                {
                    this.Log().Error("Unable to load log file {0}", ServiceLogFilename);
                    return;
                }

                using (StreamReader sr = new StreamReader(fs))
                {
                    String contents = sr.ReadToEnd();
                    View.UpdateLogText(contents);
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                Watcher.EnableRaisingEvents = true;
            }
        }

        public void ShowView()
        {
            // Loads the current contents right away, then starts watching for later changes.
            WatcherOnFileChanged(this, EventArgs.Empty);
            Watcher.EnableRaisingEvents = true;
        }

        public void HideView()
        {
            Watcher.EnableRaisingEvents = false;
        }

        public void OpenLogsFolder()
        {
            Process.Start("explorer.exe", ServiceConfiguration.LOG_DIRECTORY);
        }

        public void SaveLogsZip()
        {
            String destinationFile = View.AskUserForZipSavePath();

            // A null or empty path ends the method before any file is written.
            if (String.IsNullOrEmpty(destinationFile))
            {
                return;
            }

            // Save all the configuration and debug files
            HostInfo hostInfo = new HostInfo();
            // The info files are written into LOG_DIRECTORY itself, so the Directory.GetFiles call
            // below includes them in the zip.
            hostInfo.Save(Path.Combine(ServiceConfiguration.LOG_DIRECTORY, "hostInfo.json"));
            try
            {
                // A failure for one controller is logged and skipped, so the zip is still
                // produced.
                IController controller = ControllerUtil.GetController(Config.VolumeConfig.Connection);
                controller.ControllerInfo.Save(Path.Combine(ServiceConfiguration.LOG_DIRECTORY, "controllerInfo-primary.json"));
            }
            catch (Exception)
            {
                this.Log().Error("Error\u00A0saving\u00A0configuration\u00A0info");
            }
            for (int i = 0; i < Config.SnapConfigs.Count; i++)
            {
                try
                {
                    IController controller = ControllerUtil.GetController(Config.SnapConfigs[i].Connection);
                    // The list index keeps the names distinct, for example
                    // controllerInfo-snapConfig-0.json for the first entry.
                    String filename = String.Format("controllerInfo-snapConfig-{0}.json", i);
                    filename = Path.Combine(ServiceConfiguration.LOG_DIRECTORY, filename);
                    controller.ControllerInfo.Save(filename);
                }
                catch (Exception)
                {
                    this.Log().Error("Error saving snapConfig configuration info");
                }
            }


            using (ZipFile zip = new ZipFile())
            {
                // Only files at the top level of the directory are listed. Passing an empty path
                // to AddFile puts each one at the root of the archive.
                String[] files = Directory.GetFiles(ServiceConfiguration.LOG_DIRECTORY);
                foreach (var file in files)
                {
                    zip.AddFile(file, String.Empty);
                }

                zip.Save(destinationFile);
            }
        }
    }
}
