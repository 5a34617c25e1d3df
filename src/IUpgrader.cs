/*
 * Declares how to apply upgrades and read current and available database version numbers.
 */
namespace VALNEVIK.Huxley.DataUpgrader
{
    public interface IUpgrader
    {
        void Upgrade(long version = 0);

        long GetCurrentDbVersion();

        long[] GetAvailableUpgradeVersions();
    }
}
