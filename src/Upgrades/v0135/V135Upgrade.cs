/*
 * Adds a uid column to EmployeePaymentSummary through the shared AddUidColumnToTable helper in the
 * schema step. The other three steps make no changes.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0135;

[Migration(135)]
public class V135Upgrade : VersionUpgrade
{
    private const string EmployeePaymentSummaryTableName = "EmployeePaymentSummary";

    protected override void AddNewSchema()
    {
        AddUidColumnToTable(EmployeePaymentSummaryTableName);
    }

    protected override void AlterData()
    {
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
