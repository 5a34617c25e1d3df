/*
 * Migration 86 adds a TaxablePaymentsReporting flag to company preferences, employee payroll
 * details, supplier buying details and business events, all in the add-schema step.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0086
{
    [Migration(86)]
    public class V86Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            // add columns for taxable payments reporting
            Alter.Table("CompanyPreferences").AddColumn("TaxablePaymentsReporting").AsBoolean().NotNullable().WithDefaultValue(false);
            // The company flag is not null and defaults to false, but these three are nullable
            // with no default, so existing rows hold null.
            Alter.Table("EmployeePayrollDetails").AddColumn("TaxablePaymentsReporting").AsBoolean().Nullable();
            Alter.Table("SupplierBuyingDetails").AddColumn("TaxablePaymentsReporting").AsBoolean().Nullable();
            Alter.Table("BusinessEvent").AddColumn("TaxablePaymentsReporting").AsBoolean().Nullable();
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
