/*
 * Integration tests for the recovery service. Each test copies the sample controller folders and
 * queue file into a fresh temp directory, points DATAONTAP_STANDIN at the controllers and serves
 * the queue file through a StorageCenterServer on a free loopback port. The tests then drive
 * RecoveryManager, both queue types and RecoveryService against that setup, and check queue
 * contents and recovered files on disk. NewConfig builds a configuration with a primary volume and
 * one SnapMirror destination on 127.0.0.1. Item builds raw queue entries in the JSON shape the
 * queue file uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.Service;
using Newtonsoft.Json.Linq;
using StorageCenter;
using Xunit;

// DATAONTAP_STANDIN is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaLor.RecoveryManager.Service.Tests
{
    /// <summary>
    /// Each test gets its own copy of the sample controllers and queue, and a StorageCenter
    /// stand-in on a free localhost port.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance keeps one test's controller copies and queue edits out
        /// of the next; Dispose deletes it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rm-service-" + Guid.NewGuid().ToString("N"));
        private readonly string _queueFile;
        private readonly StorageCenterServer _server;
        private readonly ServiceConfiguration _config;

        public ServiceTests()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary folder until it reaches the folder holding the
            // solution file, where the stubs folder lives.
            while (!File.Exists(Path.Combine(root, "GaldaLorRecoveryManager.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            CopyFolder(Path.Combine(root, "stubs", "DataONTAP", "sample"), Path.Combine(_dir, "controllers"));
            // Set only after the copy exists, so controller access reads this test's private copy;
            // because the variable is process-wide, the assembly attribute above keeps tests from
            // overlapping.
            Environment.SetEnvironmentVariable("DATAONTAP_STANDIN", Path.Combine(_dir, "controllers"));
            _queueFile = Path.Combine(_dir, "queue.json");
            File.Copy(Path.Combine(root, "stubs", "StorageCenter", "sample-queue.json"), _queueFile);

            // Binding to port 0 makes the OS pick a free port. The listener is stopped at once so
            // StorageCenterServer can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new StorageCenterServer(string.Format("http://localhost:{0}/", port), _queueFile);
            _server.Start();
            _config = NewConfig(string.Format("http://localhost:{0}/", port));
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Both volumes use the same host and vserver, so the mirror copy is looked up on the same
        /// local controller tree as the primary.
        /// </summary>
        private static ServiceConfiguration NewConfig(string url)
        {
            var config = new ServiceConfiguration { ConfigVersion = 1, StorageCenterUrl = url };
            SetVolume(config.VolumeConfig, "home");
            var mirror = new SnapConfig { Type = SnapConfigType.SnapMirror, Destination = "svm1:home_mirror" };
            SetVolume(mirror, "home_mirror");
            config.SnapConfigs.Add(mirror);
            return config;
        }

        private static void SetVolume(VolumeConfig volume, string name)
        {
            volume.Volume = name;
            volume.VfilerOrVserver = "svm1";
            volume.Connection.Hostname = "127.0.0.1";
            volume.Connection.Username = "admin";
            volume.Connection.Password = "admin1";
            volume.NdmpCredential.Hostname = "127.0.0.1";
            volume.NdmpCredential.Username = "ndmpuser";
            volume.NdmpCredential.Password = "ndmp1";
        }

        private static void CopyFolder(string source, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)));
            }
            foreach (var folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(dest, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// Property names match RecoveryQueueWorkItem, as the deserialisation in the file system
        /// queue test relies on. RetryTimestamp holds DateTime ticks as a string. The blob is
        /// pipe-separated key=value pairs using one name for source, target and filename;
        /// recovered=0 marks the item as pending.
        /// </summary>
        private static JObject Item(string id, string file, string lockServer, long retryTicks)
        {
            return new JObject
            {
                { "Id", id }, { "Operation", "recovery" }, { "LockServerId", lockServer }, { "RetryTimestamp", retryTicks.ToString() },
                { "DataBlob", string.Format("bp=bp1|accountid=acct1|sourcefilepath={0}|targetfilepath={0}|filename={0}|recovered=0", file) }
            };
        }

        private string HomeFile(string name)
        {
            // Mirrors the bp and accountid values in Item's blob, so this is where a recovered
            // file should appear on the home volume.
            return Path.Combine(_dir, "controllers", "127.0.0.1", "vol", "home", "persistentstorage", "bp1", "acct1", name);
        }

        [Fact]
        public void ProcessWorkItems_RecoversPendingItemsAndLeavesOthersLocks()
        {
            // The sample queue already holds item-snapshot, item-snapmirror and item-missing; the
            // test appends three items with different lock states.
            var queue = JObject.Parse(File.ReadAllText(_queueFile));
            var items = (JArray)queue["Queues"][0]["Items"];
            // Locked by another server with a retry time one hour ahead; the test expects it left
            // at "0" and still owned by OTHER.
            items.Add(Item("item-locked", "report.txt", "OTHER", DateTime.UtcNow.AddHours(1).Ticks));
            // The lock expired a minute ago, so this server is expected to take it over and
            // recover the file.
            items.Add(Item("item-expired", "readme.txt", "OTHER", DateTime.UtcNow.AddMinutes(-1).Ticks));
            // The ampersand, equals and plus signs check that the name comes back unchanged
            // through the HTTP queue and the blob parsing.
            const string special = "q&a=1+2.txt";
            items.Add(Item("item-special", special, "none", 0));
            File.WriteAllText(_queueFile, queue.ToString());
            // Only the hourly.0 snapshot holds this file, so recovery must find it there.
            File.WriteAllText(Path.Combine(_dir, "controllers", "127.0.0.1", "vol", "home", ".snapshot", "hourly.0", "persistentstorage", "bp1", "acct1", special), "x");

            new RecoveryManager(_config).ProcessWorkItems();

            var results = new StorageCenterQueue(_config).GetWorkItems().ToDictionary(i => i.Id);
            // Per id: "1" means recovered, "-1" means not found in any snapshot, "0" means not
            // processed.
            Assert.Equal(new[] { "1", "1", "-1", "0", "1", "1" },
                new[] { "item-snapshot", "item-snapmirror", "item-missing", "item-locked", "item-expired", "item-special" }.Select(id => results[id].Blob.Recovered));
            Assert.Equal(special, results["item-special"].Blob.Filename);
            Assert.True(File.Exists(HomeFile(special)));
            Assert.Equal("Success", results["item-snapshot"].Blob.Reason);
            Assert.Equal("Success", results["item-snapmirror"].Blob.Reason);
            Assert.Equal("File not found in snapshots; Unable to find file in Snapshots; ", results["item-missing"].Blob.Reason);
            Assert.True(File.Exists(HomeFile("report.txt")));
            Assert.True(File.Exists(HomeFile("budget.txt")));
            Assert.False(File.Exists(HomeFile("missing.txt")));
            Assert.Equal(Environment.MachineName, results["item-snapshot"].LockServerId);
            // Processed items get a retry time at least 50 minutes past now, which keeps other
            // servers off them.
            Assert.True(new DateTime(long.Parse(results["item-snapshot"].RetryTimestamp)) > DateTime.UtcNow.AddMinutes(50));
            Assert.Equal("OTHER", results["item-locked"].LockServerId);
            Assert.Equal(Environment.MachineName, results["item-expired"].LockServerId);
            Assert.False(string.IsNullOrEmpty(results["item-expired"].LockTimestamp));
        }

        [Fact]
        public void StorageCenterQueue_CreatesDetectsAndDeletesTheQueue()
        {
            var queue = new StorageCenterQueue(_config);
            // The copied sample queue exists at start, so detection succeeds before any create; a
            // second delete then returns false.
            Assert.True(queue.DetectRecoveryQueue());
            Assert.True(queue.DeleteRecoveryQueue());
            Assert.False(queue.DetectRecoveryQueue());
            Assert.False(queue.DeleteRecoveryQueue());
            // Null while the queue is absent, but an empty list once it has been recreated.
            Assert.Null(queue.GetWorkItems());
            Assert.True(queue.CreateRecoveryQueue());
            Assert.True(queue.DetectRecoveryQueue());
            Assert.Empty(queue.GetWorkItems());
            Assert.Null(queue.GetWorkItem("item-snapshot"));
        }

        [Fact]
        public void FileSystemQueue_KeepsItemsForRecoveryManager()
        {
            // The share folder does not exist yet, so detection fails until CreateRecoveryQueue
            // makes it.
            var queue = new FileSystemQueue(_config) { CifsShare = Path.Combine(_dir, "share") };
            Assert.False(queue.DetectRecoveryQueue());
            Assert.True(queue.CreateRecoveryQueue());
            Assert.True(queue.DetectRecoveryQueue());
            var item = Item("fs-item", "report.txt", "none", 0).ToObject<RecoveryQueueWorkItem>();
            Assert.True(queue.SaveWorkItem(item));
            Assert.Equal("report.txt", queue.GetWorkItem("fs-item").Blob.Filename);

            // Passing the queue makes RecoveryManager work from the share folder instead of the
            // StorageCenter server.
            new RecoveryManager(_config, queue).ProcessWorkItems();

            var saved = queue.GetWorkItems().Single();
            Assert.Equal("1", saved.Blob.Recovered);
            Assert.Equal(Environment.MachineName, saved.LockServerId);
            Assert.True(File.Exists(HomeFile("report.txt")));
            queue.Clear();
            Assert.Empty(queue.GetWorkItems());
        }

        [Fact]
        public void RecoveryService_WritesDefaultsAndReloadsChangedValidSettings()
        {
            var file = Path.Combine(_dir, "settings", "settings.json");
            // The loaded settings live in a private field, read by reflection to see what the
            // service accepted.
            var loaded = typeof(RecoveryService).GetField("Config", BindingFlags.Instance | BindingFlags.NonPublic);
            var service = new RecoveryService(file);
            service.StartProcess();
            try
            {
                // The defaults name no volume, so they are written but not used.
                Assert.True(File.Exists(file));
                Assert.Null(loaded.GetValue(service));

                _config.Save(file);
                // The reload happens in the background after the file changes, so the test polls
                // rather than checking once.
                Assert.True(WaitFor(() => _config.Equals(loaded.GetValue(service))));

                var invalid = _config.Clone();
                // A thread count of 30 should be rejected. The two-second sleep gives the watcher
                // time to react before the test checks that the earlier value of 2 is kept.
                invalid.WorkerThreadCount = 30;
                invalid.Save(file);
                Thread.Sleep(2000);
                Assert.Equal(2, ((ServiceConfiguration)loaded.GetValue(service)).WorkerThreadCount);
            }
            finally
            {
                service.StopProcess();
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // At most 100 polls 100 ms apart, about ten seconds; the final call reports whether
            // the condition was met in time.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
