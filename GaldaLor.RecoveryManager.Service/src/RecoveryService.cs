using System;
using System.ServiceProcess;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.Log;
using GaldaLor.RecoveryManager.Data.Config.Validators;
using System.Threading;
using GaldaLor.RecoveryManager.Util;


namespace GaldaLor.RecoveryManager.Service
{
    /// <summary>
    /// Windows service that polls the queue on a one-shot timer and rebuilds its manager when the
    /// config file changes.
    /// </summary>
    public class RecoveryService : ServiceBase
    {
        public const string SERVICE_NAME = @"GaldaLorRecoveryManager";

        private readonly System.Threading.Timer ServiceTimer;
        private readonly FileWatcher Watcher;
        private IRecoveryManager Manager;
        private ServiceConfiguration Config;
        private readonly string ServiceConfigFilename;
        private volatile bool Stopped;

        /// <summary>
        /// Intended for unit testing.  Constructs a new RecoveryService around a specific
        /// Recovery Manager configuration.
        /// </summary>
        /// <param name="config">Configuration for the new RecoveryService</param>
        public RecoveryService(ServiceConfiguration config, IRecoveryManager manager) : this()
        {
            this.Config = config;
            this.Manager = manager;
        }

        /// <summary>
        /// Timer is created stopped; nothing runs until StartTimer is called after a config load.
        /// </summary>
        private RecoveryService()
        {
            this.ServiceName = SERVICE_NAME;
            ServiceTimer = new System.Threading.Timer(this.ServiceTimerCallback);
        }

        /// <summary>
        /// Constructs a new RecoveryService around a specific configuration.
        /// </summary>
        /// <param name="config">Configuration for the new RecoveryService</param>
        public RecoveryService(ServiceConfiguration config)
            : this()
        {
            this.Config = config;
            this.Manager = new RecoveryManager(config);
        }

        /// <summary>
        /// Only this constructor sets the watcher and config filename; StartProcess needs both, so
        /// the other constructors cannot be started through it.
        /// </summary>
        public RecoveryService(string filename) : this()
        {
            this.ServiceConfigFilename = filename;
            this.Watcher = new FileWatcher(filename, false);
            this.Watcher.FileChanged += this.WatcherOnFileChanged;
        }

        /// <summary>
        /// This method tries to load the config file.  Ensures that the config properly validates
        /// and that the configuration is different (e.g. was modified) since it was last loaded.
        /// On success the timer is restarted with a new manager for the loaded configuration.
        /// </summary>
        /// <returns>Returns true if the load succeeds; returns false otherwise.</returns>
        private bool LoadConfig()
        {
            ServiceConfiguration config = null;

            try
            {
                config = new ServiceConfiguration(this.ServiceConfigFilename);
            }
            catch (Exception e)
            {
                this.Log().Error("error loading configuration {0}", e.ToString());
                return false;
            }

            // Skipping an unchanged config avoids restarting the timer on watcher events that do
            // not alter settings.
            if (config.Equals(Config))
            {
                this.Log().Info("configuration hasnt changed");
                return false;
            }

            if (!ValidateConfig(config))
            {
                this.Log().Error("error validating configuration");
                return false;
            }
            this.Log().Info("starting service with new configuration");
            // Stop the timer before swapping Config and Manager so the next poll uses the new
            // pair; a pass already running keeps the old manager.
            this.StopTimer();
            this.Config = config;
            this.Manager = new RecoveryManager(Config);

            this.Log().Info("configuration successfully loaded");

            this.StartTimer();

            return true;
        }

        private bool ValidateConfig(IValidatable config)
        {
            ValidationResult validationResult = config.Validate();
            if (!validationResult.IsValid)
            {
                this.Log().Error("configuration contains errors");
                foreach (ValidationError error in validationResult.Errors)
                {
                    this.Log().Error(error.ErrorMessage);
                }
            }
            return validationResult.IsValid;
        }

        private void WatcherOnFileChanged(object sender, EventArgs eventArgs)
        {
            this.Log().Debug("Configuration file change detected");
            LoadConfig();
        }

        /// <summary>
        /// Exceptions are logged and swallowed so one failed pass never stops future polling.
        /// </summary>
        private void ServiceTimerCallback(object state)
        {
            this.Log().Debug("timer elapsed");
            try
            {
                Manager.ProcessWorkItems();
            }
            catch (Exception e)
            {
                this.Log().Error("unhandled exception while processing work items {0}", e.ToString());
            }

            // Re-armed only after the pass finishes, so passes never overlap and the poll time is
            // the gap between passes; a pass that ends after StopProcess leaves it stopped.
            if (!this.Stopped) this.StartTimer();
        }

        public void StartProcess()
        {
            this.Log().Info("Service starting");
            this.Stopped = false;

            // A failed initial load leaves the timer stopped; polling begins only once a valid
            // config is loaded by a later file change.
            this.LoadConfig();

            this.Watcher.Start();

            this.Log().Info("Service started");
        }

        public void StopProcess()
        {
            this.Log().Info("Service stopping");

            this.Watcher.Stop();
            this.Stopped = true;
            this.StopTimer();

            this.Log().Info("Service stopped");
        }

        private void StartTimer()
        {
            System.Int64 configServicePollTime = System.Convert.ToInt64(Config.ServicePollTime.TotalMilliseconds);

            // An infinite period makes the timer fire once; ServiceTimerCallback re-arms it.
            ServiceTimer.Change(configServicePollTime, Timeout.Infinite);
        }

        private void StopTimer()
        {
            this.Log().Info("stopping timer");
            // An infinite due time disables the timer; a callback already running still completes.
            ServiceTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        #region overrides

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            this.StartProcess();
        }

        protected override void OnStop()
        {
            base.OnStop();
            this.StopProcess();
        }

        #endregion
    }
}
