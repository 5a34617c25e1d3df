/*
 * Two enums, each with a single member pinned to an explicit value.
 */
namespace VALNEVIK.Huxley.DataUpgrader
{
    public enum RemittanceMethod
    {
        PaperRemittance = 1
    }

    public enum ComplianceRegion
    {
        NewZealand = 64
    }
}
