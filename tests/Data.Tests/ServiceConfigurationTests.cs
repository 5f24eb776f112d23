using System.IO;
using GaldaLor.RecoveryManager.Data.Config;
using Xunit;

namespace GaldaLor.RecoveryManager.Data.Tests
{
    public class ServiceConfigurationTests
    {
        [Fact]
        public void MissingFileIsWrittenWithDefaults()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.json");
            var config = new ServiceConfiguration(file);
            Assert.True(File.Exists(file));
            Assert.Equal(1, config.ConfigVersion);
        }
    }
}
