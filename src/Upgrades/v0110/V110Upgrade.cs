/*
 * Cleans up data with plain SQL. It removes empty payment summary fields, aligns order line
 * locations with whether each line's item is inventoried, and clears a zero purchase origin on two
 * business event types.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0110
{
    [Migration(110)]
    public class V110Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            Execute.Sql("DELETE FROM ReportableEmployeePaymentSummaryField WHERE Amount=0 AND GeneratedAmount=0 AND (Description='' OR Description IS NULL)");
            // These statements come in pairs for each line table. Inventoried items with no
            // location get location 1, non-inventoried items lose any location, and lines without
            // an item are untouched. For example, ItemId 5 in InventoriedItem with a null
            // LocationId becomes 1, while ItemId 9 not in InventoriedItem with LocationId 3
            // becomes null.
            Execute.Sql("Update SaleOrderLine Set LocationId = 1 where LocationId is null AND ItemId is not null AND ItemId IN (SELECT ItemId FROM InventoriedItem)");
            Execute.Sql("Update SaleOrderLine Set LocationId = null where LocationId is not null AND ItemId is not null AND ItemId NOT IN (SELECT ItemId FROM InventoriedItem)");
            Execute.Sql("Update PurchaseOrderLine Set LocationId = 1 where LocationId is null AND ItemId is not null AND ItemId IN (SELECT ItemId FROM InventoriedItem)");
            Execute.Sql("Update PurchaseOrderLine Set LocationId = null where LocationId is not null AND ItemId is not null AND ItemId NOT IN (SELECT ItemId FROM InventoriedItem)");
            Execute.Sql("UPDATE BusinessEvent SET PurchaseOrigin = null WHERE (Type = 7 OR Type = 16) AND PurchaseOrigin = 0");
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
