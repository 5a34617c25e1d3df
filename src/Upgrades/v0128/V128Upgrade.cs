/*
 * Sets RemittanceMethod to the integer value of PaperRemittance on every SupplierPaymentDetails
 * row, since the update has no WHERE clause.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0128;

[Migration(128)]
public class V128Upgrade : VersionUpgrade
{
    protected override void AddNewSchema()
    {
    }

    protected override void AlterData()
    {
        Execute.Sql($"Update SupplierPaymentDetails set RemittanceMethod={(int)RemittanceMethod.PaperRemittance}");
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
