/*
 * Names four database targets, each with a fixed integer value starting at zero.
 */
namespace VALNEVIK.Huxley.DataUpgrader
{
    public enum DbProvider
    {
        SqlCe = 0,
        SqlAzure = 1,
        SqlServer2008 = 2,
        SqlExpressLocalDb = 3
    }
}
