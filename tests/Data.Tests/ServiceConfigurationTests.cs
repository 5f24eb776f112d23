/*
 * Checks how ServiceConfiguration creates, saves, upgrades, validates and compares settings, and
 * how RecoveryQueueWorkItem parses and rebuilds its DataBlob text. Each settings test uses its own
 * random temp folder, which the constructor creates when the file is missing. Results are read
 * back through a fresh ServiceConfiguration, so only what Save or the upgrade wrote counts. The
 * upgrade test builds the old layout with Newtonsoft JObjects and writes it before loading.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GaldaLor.RecoveryManager.Data.Tests
{
    public class ServiceConfigurationTests
    {
        private static string NewFile()
        {
            // The folder is not created here; the first ServiceConfiguration on the path creates
            // it and the file.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.json");
        }

        private static SnapConfig Snap(SnapConfigType type, string destination)
        {
            // Fills the fields the validator checks for a snap config, but not the NDMP password,
            // so ValidSettingsPass can add the result as it is.
            var snap = new SnapConfig { Type = type, Destination = destination, Volume = "vol1", VfilerOrVserver = "vs1" };
            snap.Connection.Hostname = "127.0.0.2";
            snap.Connection.Username = "admin";
            snap.Connection.Password = "secret-pass";
            snap.NdmpCredential.Hostname = "127.0.0.2";
            snap.NdmpCredential.Username = "ndmp";
            return snap;
        }

        [Fact]
        public void MissingFileIsCreatedAndSavedSettingsReadBack()
        {
            var file = NewFile();
            var config = new ServiceConfiguration(file);
            Assert.True(File.Exists(file));
            // A second instance on the newly created file reads DEFAULT_SERVICE_POLL_TIME.
            Assert.Equal(ServiceConfiguration.DEFAULT_SERVICE_POLL_TIME, new ServiceConfiguration(file).ServicePollTime);

            config.ServicePollTime = TimeSpan.FromMinutes(7);
            config.VolumeConfig.Volume = "primary";
            config.VolumeConfig.Connection.Username = "admin";
            config.VolumeConfig.Connection.Password = "secret-pass";
            config.SnapConfigs.Add(Snap(SnapConfigType.SnapVault, "vault_dest"));
            config.Save();

            var text = File.ReadAllText(file);
            // Credentials are not stored as plain text: neither the password nor the quoted user
            // name appears in the file, yet the reread object returns them.
            Assert.DoesNotContain("secret-pass", text);
            Assert.DoesNotContain("\"admin\"", text);

            var reread = new ServiceConfiguration(file);
            // Assert.Equal uses ServiceConfiguration's own equality, which compares contents,
            // including the snap list.
            Assert.Equal(config, reread);
            Assert.Equal("secret-pass", reread.VolumeConfig.Connection.Password);
            Assert.Same(SnapConfigType.SnapVault, reread.SnapConfigs.Single().Type);
        }

        [Fact]
        public void VersionZeroFileIsUpgraded()
        {
            var zeroKey = new AESEncryptor(new byte[16]);
            // Builds one engine section of the old layout; ShouldCheck is true only when a
            // destination is given, and credentials are stored as Base64 from the encryptor above.
            Func<string, JObject> engine = dest => new JObject(
                new JProperty("ShouldCheck", dest != null),
                new JProperty("Destination", dest), new JProperty("Volume", "vol1"), new JProperty("VfilerOrVserver", "vs1"),
                new JProperty("Connection", new JObject(new JProperty("Hostname", "127.0.0.2"), new JProperty("VfilerOrVserver", "vs2"),
                    new JProperty("Username", zeroKey.EncryptToBase64("admin")), new JProperty("Password", zeroKey.EncryptToBase64("pw")))),
                new JProperty("NdmpCredential", new JObject(
                    new JProperty("Username", zeroKey.EncryptToBase64("ndmp")), new JProperty("Password", zeroKey.EncryptToBase64("npw")))));
            // In the old layout the poll time is in whole minutes, and SnapMirror and SnapVault
            // each have their own named section instead of a list.
            var old = new JObject(
                new JProperty("PollTimeMinutes", 9),
                new JProperty("StorageCenterUrl", "http://localhost:8080"),
                new JProperty("VolumeConfig", new JObject(new JProperty("Connection", new JObject(
                    new JProperty("Username", zeroKey.EncryptToBase64("old-user")))))),
                new JProperty("SnapMirror", engine("mirror_dest")),
                new JProperty("SnapVault", engine("vault_dest")));
            var file = NewFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, old.ToString());

            // Loading finds no ConfigVersion, converts the old layout and writes the file back.
            var config = new ServiceConfiguration(file);

            // PollTimeMinutes 9 becomes a 9-minute TimeSpan, the stored credentials come back as
            // plain text, and the two sections become a list in mirror, vault order.
            Assert.Equal(1, config.ConfigVersion);
            Assert.Equal(TimeSpan.FromMinutes(9), config.ServicePollTime);
            Assert.Equal("old-user", config.VolumeConfig.Connection.Username);
            Assert.Equal(new[] { SnapConfigType.SnapMirror, SnapConfigType.SnapVault }, config.SnapConfigs.Select(s => s.Type));
            var mirror = config.SnapConfigs[0];
            Assert.Equal("mirror_dest", mirror.Destination);
            Assert.Equal("admin", mirror.Connection.Username);
            Assert.Equal("pw", mirror.Connection.Password);
            Assert.Equal("npw", mirror.NdmpCredential.Password);
            // The rewritten file carries ConfigVersion 1, and loading it again gives an equal
            // object.
            Assert.Equal(1, (int) JObject.Parse(File.ReadAllText(file))["ConfigVersion"]);
            Assert.Equal(config, new ServiceConfiguration(file));

            // An engine that is null or has no ShouldCheck is skipped; the rest still upgrades.
            old["SnapMirror"] = JValue.CreateNull();
            ((JObject)old["SnapVault"]).Remove("ShouldCheck");
            // Rewrites the old layout with the mirror section null and the vault section lacking
            // ShouldCheck.
            File.WriteAllText(file, old.ToString());
            config = new ServiceConfiguration(file);
            Assert.Equal(TimeSpan.FromMinutes(9), config.ServicePollTime);
            // Both sections are dropped, but the poll time still converts.
            Assert.Empty(config.SnapConfigs);

            // Settings that can't be written, as a file stands where their folder would be, have
            // nothing to carry over, and loading them ends.
            var load = Task.Run(() => new ServiceConfiguration(Path.Combine(file, "settings.json")));
            // Running the load on a task with a 10-second wait turns a load that never returns
            // into a failed assertion instead of a stuck run.
            Assert.True(load.Wait(TimeSpan.FromSeconds(10)));
            // The result reports version 1 even though nothing could be written.
            Assert.Equal(1, load.Result.ConfigVersion);
        }

        [Fact]
        public void ValidatorReportsEachBrokenRule()
        {
            // Each value breaks one rule: 19 is above the 18-thread limit, -1 is under the retry
            // floor of 0, 30 seconds and zero are under one minute, and 2 days is over one day.
            // The ftp URL with /rest breaks two rules.
            var config = new ServiceConfiguration
            {
                WorkerThreadCount = 19,
                NdmpRetryCount = -1,
                NdmpTimeout = TimeSpan.FromSeconds(30),
                QueueRetryTimeSpan = TimeSpan.FromDays(2),
                ServicePollTime = TimeSpan.Zero,
                StorageCenterUrl = "ftp://localhost/rest"
            };
            // An empty SnapMirror entry adds its own block of messages after the volume's.
            config.SnapConfigs.Add(new SnapConfig { Type = SnapConfigType.SnapMirror });

            var messages = config.Validate().Errors.Select(e => e.ErrorMessage).ToList();

            Assert.False(config.Validate().IsValid);
            // The order is the service settings, then the volume (Volume, then hostname and user
            // name of the connection and of the NDMP credential), then each snap config, which
            // adds Destination first. No rule asks for a password.
            Assert.Equal(new[] {
                "WorkerThreadCount must be between 1 and 18",
                "NdmpRetryCount must be between 0 and 100",
                "NdmpTimeout must be between 1 minute and 1 day",
                "QueueRetryTimeSpan must be between 1 minute and 1 day",
                "ServicePollTime must be between 1 minute and 1 day",
                "StorageCenterUrl must be HTTP or HTTPS",
                "StorageCenterUrl can not have anything in the path",
                "Volume must be not null or whitespace",
                "Hostname must be not null or whitespace",
                "Username must be not null or whitespace",
                "Hostname must be not null or whitespace",
                "Username must be not null or whitespace",
                "Destination must be not null or whitespace",
                "Volume must be not null or whitespace",
                "Hostname must be not null or whitespace",
                "Username must be not null or whitespace",
                "Hostname must be not null or whitespace",
                "Username must be not null or whitespace" }, messages);

            // Whitespace cannot be parsed as a URL and gives a separate message.
            config.StorageCenterUrl = " ";
            Assert.Contains("StorageCenterUrl is not a valid URL", config.Validate().Errors.Select(e => e.ErrorMessage));
        }

        [Fact]
        public void ValidSettingsPass()
        {
            var config = new ServiceConfiguration();
            config.VolumeConfig.Volume = "vol1";
            // Both connections of the volume need a hostname and a user name; no password is set
            // and validation still passes.
            foreach (var connection in new[] { config.VolumeConfig.Connection, config.VolumeConfig.NdmpCredential })
            {
                connection.Hostname = "127.0.0.1";
                connection.Username = "admin";
            }
            config.SnapConfigs.Add(Snap(SnapConfigType.SnapMirror, "dest"));
            Assert.True(config.Validate().IsValid);
        }

        [Fact]
        public void ChangedCloneIsNotEqual()
        {
            var config = new ServiceConfiguration();
            config.SnapConfigs.Add(Snap(SnapConfigType.SnapMirror, "mirror_dest"));
            config.SnapConfigs.Add(Snap(SnapConfigType.SnapVault, "vault_dest"));

            // Clone is deep: the copy has equal contents and hash code but distinct Connection
            // objects, so edits to the clone leave the original alone.
            var clone = config.Clone();
            Assert.Equal(config, clone);
            Assert.Equal(config.GetHashCode(), clone.GetHashCode());
            Assert.NotSame(config.SnapConfigs[0].Connection, clone.SnapConfigs[0].Connection);

            clone.SnapConfigs[0].NdmpCredential.Password = "changed";
            Assert.NotEqual(config, clone);
            // The original keeps the NDMP password that Snap never set.
            Assert.Equal(string.Empty, config.SnapConfigs[0].NdmpCredential.Password);

            clone = config.Clone();
            // Reversing only the clone's list makes the two unequal, so equality depends on list
            // order.
            clone.SnapConfigs.Reverse();
            Assert.NotEqual(config, clone);

            var volume = config.VolumeConfig.Clone();
            // The connection's VfilerOrVserver takes part in VolumeConfig equality.
            volume.Connection.VfilerOrVserver = "other";
            Assert.NotEqual(config.VolumeConfig, volume);
        }

        [Fact]
        public void DataBlobRoundTripsThroughWorkItem()
        {
            // The blob is pipe-separated key=value pairs, and a value keeps every = after the
            // first, as in dir/a=1.txt. The bad segment, the empty one and x=1=2 must not stop the
            // known keys from parsing.
            var item = new RecoveryQueueWorkItem
            {
                DataBlob = "operation=recover|accountid=acc1|bp=bp7|sourcefilepath=dir/a=1.txt|targetfilepath=dir/b.txt|filename=a.txt|bad|x=1=2||recovered=0"
            };

            Assert.Equal("acc1", item.Blob.AccountId);
            Assert.Equal("0", item.Blob.Recovered);
            // Paths are built as /persistentstorage/ + bp + / + accountid + / + the relative path,
            // so bp7, acc1 and dir/a=1.txt give /persistentstorage/bp7/acc1/dir/a=1.txt.
            Assert.Equal("/persistentstorage/bp7/acc1/dir/a=1.txt", item.SourceFilePath);
            Assert.Equal("/persistentstorage/bp7/acc1/dir/b.txt", item.DestFilePath);

            // RESTORE_FAILURE appears in the rebuilt blob as -1, per the assertion on the copy.
            item.Blob.Recovered = DataBlob.RESTORE_FAILURE;
            item.Blob.Reason = "no snapshot";
            var culture = Thread.CurrentThread.CurrentCulture;
            // tr-TR upper- and lower-cases the letter i differently, and keys such as accountid
            // and filename contain it. Parsing under tr-TR shows that key matching does not depend
            // on the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            RecoveryQueueWorkItem copy;
            try
            {
                copy = new RecoveryQueueWorkItem { DataBlob = item.DataBlob };
            }
            finally
            {
                // Restored in finally so a failed parse cannot leave tr-TR on the thread for later
                // tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // Rebuilding item.DataBlob after the changes and parsing it again gives the same text
            // and fields. Pid stays null because the blob has no pid key.
            Assert.Equal(item.DataBlob, copy.DataBlob);
            Assert.Equal("-1", copy.Blob.Recovered);
            Assert.Equal("no snapshot", copy.Blob.Reason);
            Assert.Equal("acc1", copy.Blob.AccountId);
            Assert.Equal("dir/a=1.txt", copy.Blob.SourceFilepath);
            Assert.Null(copy.Blob.Pid);
        }
    }
}
