/*
 * Migration 78 adds reporting flags: a non-nullable boolean on BusinessEvent,
 * EmployeePayrollDetails and SupplierBuyingDetails, plus a nullable ABNNumber string on
 * EmployeePayrollDetails. Of the four VersionUpgrade hooks it overrides, only AddNewSchema changes
 * anything.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0078
{
    /// <summary>
    /// FluentMigrator uses the version 78 to order this migration among the others and to record it
    /// once applied.
    /// </summary>
    [Migration(78)]
    public class V78Upgrader : VersionUpgrade
    {
        private const string Db_Table_BusinessEvent = "BusinessEvent";
        private const string Db_Column_IsExcludedFromReportablePayments = "IsExcludedFromReportablePayments";
        private const string Db_Table_EmployeePayrollDetails = "EmployeePayrollDetails";
        private const string Db_Column_ABNNumber = "ABNNumber";
        private const string Db_Column_IsReportable = "IsReportable";
        private const string Db_Table_SupplierBuyingDetails = "SupplierBuyingDetails";

        protected override void AddNewSchema()
        {
            // The false default lets a NOT NULL column be added to a table that already has rows,
            // and each existing row gets false.
            Alter.Table(Db_Table_BusinessEvent)
                .AddColumn(Db_Column_IsExcludedFromReportablePayments)
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(false);

            // ABNNumber is nullable, so existing rows need no default, and its length comes from
            // the inherited Default_String_Size.
            Alter.Table(Db_Table_EmployeePayrollDetails)
                .AddColumn(Db_Column_IsReportable)
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(false)
                .AddColumn(Db_Column_ABNNumber)
                    .AsString(Default_String_Size)
                    .Nullable();

            // The same IsReportable constant is used here as on EmployeePayrollDetails, so both
            // tables get the same column name.
            Alter.Table(Db_Table_SupplierBuyingDetails)
                .AddColumn(Db_Column_IsReportable)
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(false);
        }

        protected override void AlterData()
        {
            // No data alterations required for this release
        }

        protected override void ApplyConstraints()
        {
            // No constraints required for this release
        }

        protected override void DropObsoleteSchema()
        {
            // No obsolete schema to drop for this release
        }
    }
}
