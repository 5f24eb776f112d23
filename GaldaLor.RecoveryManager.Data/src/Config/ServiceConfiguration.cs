/*
 * Holds the service's settings. The filename constructor loads them from a JSON file, writes
 * defaults if the file is missing, and then brings the file up to the current layout version.
 * DoUpgrade runs the version steps in order. The single step, UpgradeFrom0to1, rereads the raw
 * file to carry the old poll time and engine settings into ServicePollTime and SnapConfigs, then
 * sets ConfigVersion, and DoUpgrade saves the result back. Validate hands the whole object to
 * ServiceConfigurationValidator, which also checks the nested VolumeConfig and each SnapConfig.
 * Equals, GetHashCode and Clone all cover the same persisted values and leave out Filename.
 */
using GaldaLor.RecoveryManager.Data.Config.Converters;
using GaldaLor.RecoveryManager.Data.Config.Validators;
using GaldaLor.RecoveryManager.Infrastructure;
using GaldaLor.RecoveryManager.Log;
using GaldaLor.RecoveryManager.Util;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Linq;

namespace GaldaLor.RecoveryManager.Data.Config
{
    /// <summary>
    /// Loading and saving come from the JsonConfig base class. This class adds the settings, the
    /// version upgrade, validation, value equality and copying.
    /// </summary>
    public class ServiceConfiguration : JsonConfig<ServiceConfiguration>, IValidatable, ICloneable
    {
        #region Versions
        /// <summary>
        /// The layout version that current code writes. DoUpgrade raises any lower ConfigVersion
        /// one step at a time until it reaches this value.
        /// </summary>
        private const int CONFIG_VERSION = 1;
        #endregion

        #region Defaults
        /// <summary>
        /// Each default lies inside the ranges ServiceConfigurationValidator accepts. For example,
        /// 2 worker threads is within 1 to 18, and 30 minutes is within 1 minute to 1 day.
        /// </summary>
        public const string DEFAULT_STORAGE_CENTER_URL = "http://localhost";
        public const int DEFAULT_WORKER_THREAD_COUNT = 2;
        public const int DEFAULT_NDMP_RETRY_COUNT = 5;
        public static readonly TimeSpan DEFAULT_NDMP_TIMEOUT = TimeSpan.FromMinutes(30);
        public static readonly TimeSpan DEFAULT_QUEUE_RETRY_TIMESPAN = TimeSpan.FromHours(1);
        public static readonly TimeSpan DEFAULT_SERVICE_POLL_TIME = TimeSpan.FromMinutes(5);
        #endregion

        #region Fields
        private string _storageCenterUrl = DEFAULT_STORAGE_CENTER_URL;

        private int _workerThreadCount = DEFAULT_WORKER_THREAD_COUNT;
        private int _ndmpRetryCount = DEFAULT_NDMP_RETRY_COUNT;
        private TimeSpan _ndmpTimeout = DEFAULT_NDMP_TIMEOUT;
        private TimeSpan _queueRetryTimeSpan = DEFAULT_QUEUE_RETRY_TIMESPAN;
        private TimeSpan _servicePollTime = DEFAULT_SERVICE_POLL_TIME;

        /// <summary>
        /// Created here so that VolumeConfig and SnapConfigs are not null on a newly constructed
        /// object.
        /// </summary>
        private VolumeConfig _volumeConfig = new VolumeConfig();

        private SnapConfigList _snapConfigs = new SnapConfigList();
        #endregion

        #region Ctor
        /// <summary>
        /// Keeps every default, skips loading and upgrading, and leaves Filename null, which Save()
        /// then passes on. Clone builds its copy through this constructor.
        /// </summary>
        public ServiceConfiguration()
        {
        }

        public ServiceConfiguration(string filename)
        {
            // A null or empty name is refused before anything is read or written.
            if (string.IsNullOrEmpty(filename)) { throw new ArgumentNullException("filename"); }
            Filename = filename;
            try
            {
                Load(Filename);
            }
            catch (System.IO.FileNotFoundException)
            {
                // A missing file is not an error: the current defaults are written to Filename.
                // ConfigVersion was not read from any file, so it is 0, and DoUpgrade below runs
                // UpgradeFrom0to1 on the file just written, finds none of the old keys, sets
                // version 1 and saves again.
                Save();
            }
            catch (Exception ex)
            {
                // Any other load failure is logged with the full exception text and rethrown, so
                // the constructor fails and no upgrade runs.
                this.Log().Error("unable to load service configuration {0}", ex.ToString());
                throw;
            }
            // Runs after both a successful load and a fresh save of defaults.
            DoUpgrade();
        }

        /// <summary>
        /// Try to upgrade this configuration to current
        /// </summary>
        private void DoUpgrade()
        {
            // dont need to upgrade?
            if (ConfigVersion == CONFIG_VERSION)
            {
                // A matching version leaves the file untouched, and no save happens.
                return;
            }

            // Each pass runs the step for the current version. Every step must raise
            // ConfigVersion, or the loop repeats the same step. A version above CONFIG_VERSION
            // matches no case, leaves the loop after one pass and is saved unchanged.
            do
            {
                switch (ConfigVersion)
                {
                    case 0:
                        UpgradeFrom0to1();
                        break;
                }
            }
            while (ConfigVersion < CONFIG_VERSION);

            // Writes the upgraded values back, so the next load finds the current version and
            // skips the upgrade.
            Save();           
        }

        /// <summary>
        /// Version 1 moved the SnapMirror and SnapVault configuration objects into the SnapConfigs list,
        /// the encrypted objects are moved to plain text, and to be secured by the OS
        /// PollTimeMinutes became ServicePollTime
        /// 
        /// If we got this far, we hadn't gone to version 1 yet
        /// </summary>
        private void UpgradeFrom0to1()
        {
            this.Log().Info("Upgrading config from 0 to 1");
            
            JObject jsonconfig = null;
            try
            {
                // Reads the raw file again instead of using the loaded properties, because old
                // keys such as PollTimeMinutes, SnapMirror and SnapVault have no properties on
                // this class to hold them.
                var json = System.IO.File.ReadAllText(this.Filename);
                // The as cast leaves jsonconfig null when the file holds JSON that is not an
                // object, such as an array. The check below treats that like an unreadable file.
                jsonconfig = Newtonsoft.Json.JsonConvert.DeserializeObject(json) as Newtonsoft.Json.Linq.JObject;
            }
            catch (Exception)
            {
                this.Log().Error("Could not load old config to upgrade");
            }

            // If the old JSON cannot be read, there is nothing to carry over; ConfigVersion is
            // still raised, so the loop in DoUpgrade ends.
            if (jsonconfig == null) { ConfigVersion = 1; return; }

            // PollTimeMinutes became ServicePollTime
            JToken pollTimeMinutes;
            if (jsonconfig.TryGetValue("PollTimeMinutes", out pollTimeMinutes))
            {
                try
                {
                    // Example: "PollTimeMinutes": 10 becomes a ServicePollTime of 10 minutes. A
                    // value that cannot convert to int throws inside the try and is logged, and
                    // the poll time keeps the value it already had.
                    this.ServicePollTime = TimeSpan.FromMinutes(pollTimeMinutes.Value<int>());
                }
                catch (Exception)
                {
                    this.Log().Error("Could not upgrade PollTimeMinutes");
                }
            }

            // Decrypts the old base64 credential fields so that they are stored as plain text in
            // the new layout.
            var opensslAes = new AESEncryptor(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            JToken snapEngine;
            // Only engines that have ShouldCheck set are carried over. An engine that is null or
            // has no ShouldCheck key is skipped.
            if (jsonconfig.TryGetValue("SnapMirror", out snapEngine) && snapEngine is JObject && snapEngine.Value<bool?>("ShouldCheck") == true)
            {


                try
                {
                    // The nested Connection and NdmpCredential initializers set properties on the
                    // ControllerConnection objects that VolumeConfig already creates; they do not
                    // replace those objects. If any read or decryption throws, for example because
                    // there is no Connection object, the whole engine is logged and dropped. Add
                    // runs only after construction succeeds, so no partial entry is added.
                    var snapConfig = new SnapConfig
                    {
                        Type = SnapConfigType.SnapMirror,
                        Destination = snapEngine["Destination"].Value<string>(),
                        Volume = snapEngine["Volume"].Value<string>(),
                        VfilerOrVserver = snapEngine["VfilerOrVserver"].Value<string>(),
                        Connection =
                        {
                            Hostname = snapEngine["Connection"]["Hostname"].Value<string>(),
                            VfilerOrVserver = snapEngine["Connection"]["VfilerOrVserver"].Value<string>(),
                            Username = opensslAes.DecryptFromBase64(snapEngine["Connection"]["Username"].Value<string>()),
                            Password = opensslAes.DecryptFromBase64(snapEngine["Connection"]["Password"].Value<string>()),
                        },
                        NdmpCredential =
                        {
                            Username = opensslAes.DecryptFromBase64(snapEngine["NdmpCredential"]["Username"].Value<string>()),
                            Password = opensslAes.DecryptFromBase64(snapEngine["NdmpCredential"]["Password"].Value<string>())
                        }
                    };
                    this.SnapConfigs.Add(snapConfig);
                }
                catch (Exception)
                {
                    this.Log().Error("Could not upgrade SnapMirror");
                }
            }

            // Uses the same mapping as SnapMirror, with Type SnapVault. It runs even when the
            // SnapMirror step failed, so one broken engine does not stop the other.
            if (jsonconfig.TryGetValue("SnapVault", out snapEngine) && snapEngine is JObject && snapEngine.Value<bool?>("ShouldCheck") == true)
            {
                try
                {
                    var snapConfig = new SnapConfig
                    {
                        Type = SnapConfigType.SnapVault,
                        Destination = snapEngine["Destination"].Value<string>(),
                        Volume = snapEngine["Volume"].Value<string>(),
                        VfilerOrVserver = snapEngine["VfilerOrVserver"].Value<string>(),
                        Connection =
                        {
                            Hostname = snapEngine["Connection"]["Hostname"].Value<string>(),
                            VfilerOrVserver = snapEngine["Connection"]["VfilerOrVserver"].Value<string>(),
                            Username = opensslAes.DecryptFromBase64(snapEngine["Connection"]["Username"].Value<string>()),
                            Password = opensslAes.DecryptFromBase64(snapEngine["Connection"]["Password"].Value<string>()),
                        },
                        NdmpCredential =
                        {
                            Username = opensslAes.DecryptFromBase64(snapEngine["NdmpCredential"]["Username"].Value<string>()),
                            Password = opensslAes.DecryptFromBase64(snapEngine["NdmpCredential"]["Password"].Value<string>())
                        }
                    };
                    this.SnapConfigs.Add(snapConfig);
                }
                catch (Exception)
                {
                    this.Log().Error("Could not upgrade SnapVault");
                }
            }
            // Set even if the poll time or either engine failed to carry over. After DoUpgrade
            // saves, later loads see version 1, so failed parts are not retried.
            ConfigVersion = 1;
        }
        #endregion

        #region Validatable Implementation
        /// <summary>
        /// Delegates to a new ServiceConfigurationValidator on each call. That validator also
        /// checks VolumeConfig and every entry in SnapConfigs.
        /// </summary>
        public ValidationResult Validate()
        {
            var validator = new ServiceConfigurationValidator();
            var result = validator.Validate(this);
            return result;
        }
        #endregion

        #region Properties
        /// <summary>
        /// This listed the version of this configuration file for compatability reasons 
        /// </summary>
        public int ConfigVersion { get; set; }
        #endregion

        #region UserConfigurable Properties
        /// <summary>
        /// The URL of the StorageCenter API 
        /// </summary>
        public string StorageCenterUrl
        {
            // The validator requires an absolute http or https URL whose path is just "/", as the
            // default is.
            get { return _storageCenterUrl; }
            set
            {
                SetField(ref _storageCenterUrl, value, () => StorageCenterUrl);
            }
        }

        /// <summary>
        /// The number of worker threads that will process jobs
        /// </summary>
        public int WorkerThreadCount
        {
            // The validator accepts 1 to 18 inclusive.
            get { return _workerThreadCount; }
            set
            {
                SetField(ref _workerThreadCount, value, () => WorkerThreadCount);
            }
        }

        /// <summary>
        /// The number of attempts at an NDMP restore
        /// </summary>
        public int NdmpRetryCount
        {
            // The validator accepts 0 to 100 inclusive, so 0 is allowed.
            get { return _ndmpRetryCount; }
            set
            {
                SetField(ref _ndmpRetryCount, value, () => NdmpRetryCount);
            }
        }

        public TimeSpan NdmpTimeout
        {
            // The validator accepts 1 minute up to exactly 1 day. The default is 30 minutes.
            get { return _ndmpTimeout; }
            set
            {
                SetField(ref _ndmpTimeout, value, () => NdmpTimeout);
            }
        }

        public TimeSpan QueueRetryTimeSpan
        {
            // Held to the same 1 minute to 1 day range as the other time spans. The default is 1
            // hour.
            get { return _queueRetryTimeSpan; }
            set
            {
                SetField(ref _queueRetryTimeSpan, value, () => QueueRetryTimeSpan);
            }
        }

        /// <summary>
        /// This is the maximum amount of time between service polling, for when the 
        /// system can't figure out what to do next
        /// </summary>
        public TimeSpan ServicePollTime
        {
            // Version 0 files stored this as whole minutes under PollTimeMinutes, and
            // UpgradeFrom0to1 converts them into this TimeSpan.
            get { return _servicePollTime; }
            set
            {
                SetField(ref _servicePollTime, value, () => ServicePollTime);
            }
        }

        /// <summary>
        /// The private setter is used by Clone to assign a copy. Other code can change the nested
        /// object but not replace it.
        /// </summary>
        public VolumeConfig VolumeConfig
        {
            get { return _volumeConfig; }
            private set { _volumeConfig = value; }
        }

        /// <summary>
        /// UpgradeFrom0to1 adds migrated engines here. Validation checks each entry, and Equals
        /// compares entries in list order.
        /// </summary>
        public SnapConfigList SnapConfigs
        {
            get { return _snapConfigs; }
            private set { _snapConfigs = value; }
        }
        #endregion

        #region Derived Properties
        /// <summary>
        /// Kept out of the JSON so the path is not stored inside the file, and hidden from property
        /// grids. Only the filename constructor sets it.
        /// </summary>
        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public string Filename { get; private set; }
        #endregion

        #region Helper Properties
        [Newtonsoft.Json.JsonIgnore]
        public static string LOG_DIRECTORY
        {
            get
            {
                // Recomputed from DEFAULT_CONFIG_DIR on each access, so the log folder always sits
                // inside the config folder.
                var logDir = System.IO.Path.Combine(DEFAULT_CONFIG_DIR, "logs");
                return logDir;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public static string SERVICE_LOG_FILE
        {
            get
            {
                var logFile = System.IO.Path.Combine(
                    LOG_DIRECTORY,
                    "RecoveryManager.Service.log");
                return logFile;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public static string DEFAULT_FILENAME
        {
            get
            {
                // The default settings path for callers to pass in. The constructor itself does
                // not fall back to it when given an empty name.
                string path = System.IO.Path.Combine(DEFAULT_CONFIG_DIR, "settings.json");
                return path;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public static string DEFAULT_CONFIG_DIR
        {
            get
            {
                // Uses the machine-wide application data folder rather than a per-user one, so
                // every account on the machine resolves the same path.
                var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var appDir = System.IO.Path.Combine(commonAppData, "GaldaLor");
                var configDir = System.IO.Path.Combine(appDir, "GaldaLor Recovery Manager for Citrix ShareFile");
                return configDir;
            }
        }
        #endregion

        #region Methods
        public void Save()
        {
            // Writes to Filename through the base class's Save with a path. After the
            // parameterless constructor or Clone, Filename is null.
            this.Save(Filename);
        }
        #endregion

        #region Equality Members

        public override bool Equals(object obj)
        {
            // some sanity checks
            if (obj == null) { return false; }
            // The exact type check means a subclass instance never equals a plain
            // ServiceConfiguration, even when the values match.
            if (GetType() != obj.GetType()) { return false; }
            return Equals((ServiceConfiguration)obj);
        }

        public bool Equals(ServiceConfiguration obj)
        {
            if (obj == null) { return false; }
            if (Object.ReferenceEquals(this, obj)) { return true; }
            // Object.Equals calls through to the overrides in VolumeConfig and SnapConfigList, so
            // nested values are compared, not references. Filename is left out, so the same
            // settings loaded from two files compare equal.
            return Object.Equals(ConfigVersion,obj.ConfigVersion) 
                && Object.Equals(WorkerThreadCount, obj.WorkerThreadCount)
                && Object.Equals(NdmpRetryCount, obj.NdmpRetryCount) 
                && Object.Equals(NdmpTimeout, obj.NdmpTimeout) 
                && Object.Equals(QueueRetryTimeSpan, obj.QueueRetryTimeSpan)
                && Object.Equals(ServicePollTime, obj.ServicePollTime) 
                && Object.Equals(StorageCenterUrl, obj.StorageCenterUrl) 
                && Object.Equals(VolumeConfig, obj.VolumeConfig)
                && Object.Equals(SnapConfigs, obj.SnapConfigs);
        }

        public override int GetHashCode()
        {
            // The anonymous type combines the hashes of the same members that Equals compares, so
            // equal configurations give equal hashes.
            return new { ConfigVersion, WorkerThreadCount, NdmpRetryCount, NdmpTimeout, QueueRetryTimeSpan, ServicePollTime, StorageCenterUrl, VolumeConfig, SnapConfigs }.GetHashCode();
        }

        #endregion

        #region ICloneable Implementation
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public ServiceConfiguration Clone()
        {
            // Built with the parameterless constructor, so the copy has no Filename and is neither
            // loaded nor upgraded. It gets new VolumeConfig and SnapConfigList objects instead of
            // sharing the original's.
            var clone = new ServiceConfiguration()
            {
                ConfigVersion = this.ConfigVersion,
                WorkerThreadCount = this.WorkerThreadCount, 
                NdmpRetryCount = this.NdmpRetryCount,
                NdmpTimeout = this.NdmpTimeout,
                QueueRetryTimeSpan = this.QueueRetryTimeSpan,
                ServicePollTime = this.ServicePollTime,
                StorageCenterUrl = this.StorageCenterUrl,
                VolumeConfig = this.VolumeConfig.Clone(),
                SnapConfigs = this.SnapConfigs.Clone(),
            };
            return clone;
        }
        #endregion
    }
}
