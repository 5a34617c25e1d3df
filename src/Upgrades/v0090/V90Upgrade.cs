/*
 * Migration 90 adds a nullable boolean TaxablePaymentsReporting column to both the
 * BusinessEventTemplate and PurchaseOrderTemplate tables; the data, constraint and drop steps do
 * nothing.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0090
{
    using FluentMigrator;
    using Extensions;

    [Migration(90)]
    public class V90Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            // Nullable, so existing template rows keep NULL and need no default value.
            Alter.Table("BusinessEventTemplate").AddColumn("TaxablePaymentsReporting").AsBoolean().Nullable();
            Alter.Table("PurchaseOrderTemplate").AddColumn("TaxablePaymentsReporting").AsBoolean().Nullable();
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
}
