using System;
using System.IO;
using System.Threading;
using GaldaLor.RecoveryManager.Util;
using Xunit;

namespace GaldaLor.RecoveryManager.Data.Tests
{
    public class UtilTests
    {
        private static Exception OnOtherThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.Start();
            thread.Join();
            return error;
        }

        [Fact]
        public void SecondHolderOfSingleInstanceTimesOut()
        {
            var guid = Guid.NewGuid().ToString();
            using (new SingleInstance(1000, guid))
            {
                Assert.IsType<TimeoutException>(OnOtherThread(() => new SingleInstance(100, guid)));
            }
            Assert.Null(OnOtherThread(() => new SingleInstance(100, guid).Dispose()));
        }

        [Fact]
        public void FileWatcherRaisesForItsFileInAFolderMadeOnStart()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var file = Path.Combine(dir, "settings.json");
            var watcher = new FileWatcher(file, false);
            var changed = new ManualResetEventSlim();
            watcher.FileChanged += (s, e) => changed.Set();
            watcher.Start();

            File.WriteAllText(Path.Combine(dir, "other.txt"), "x");
            Assert.False(changed.Wait(1500));
            File.WriteAllText(file, "{}");
            Assert.True(changed.Wait(10000));

            watcher.Stop();
            changed.Reset();
            File.WriteAllText(file, "{ }");
            Assert.False(changed.Wait(1500));
        }
    }
}
