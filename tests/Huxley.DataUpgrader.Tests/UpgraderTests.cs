using System.Linq;
using VALNEVIK.Huxley.DataUpgrader;
using Xunit;

namespace Huxley.DataUpgrader.Tests
{
    public class UpgraderTests
    {
        [Fact]
        public void GetAvailableUpgradeVersions_lists_every_upgrade_ascending()
        {
            var versions = new Upgrader("Data Source=unused.db", DbProvider.SqlCe).GetAvailableUpgradeVersions();

            Assert.Equal(216, versions.Length);
            Assert.Equal(70, versions.First());
            Assert.Equal(325, versions.Last());
            Assert.Equal(versions.OrderBy(v => v), versions);
        }
    }
}
