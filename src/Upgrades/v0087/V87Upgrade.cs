/*
 * Migration 87 adds a nullable TaxablePaymentsReporting flag to PurchaseOrder in the add-schema
 * step with no default, so existing orders hold null, and its other steps are empty.
 */
using System;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0087
{
    [Migration(87)]
    public class V87Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            Alter.Table("PurchaseOrder").AddColumn("TaxablePaymentsReporting").AsBoolean().Nullable();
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
