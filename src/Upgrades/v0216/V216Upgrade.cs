/*
 * Migration 216 adds a nullable integer IncomeStream column to EmployeePayrollDetails. Existing
 * rows get null there, and the other three steps change nothing.
 */
using FluentMigrator;
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0216
{
    [Migration(216)]
    public class V216Upgrade : VersionUpgrade
    {
        public const string TableEmployeePayrollDetails = "EmployeePayrollDetails";
        public const string ColumnIncomeStream = "IncomeStream";

        protected override void AddNewSchema()
        {
            Alter.Table(TableEmployeePayrollDetails)
                .AddColumn(ColumnIncomeStream).AsInt32().Nullable();
        }

        /// <summary>
        /// No data or constraint change goes with the new column.
        /// </summary>
        protected override void AlterData() { }

        protected override void ApplyConstraints() { }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        protected override void DropObsoleteSchema() { }
    }
}
