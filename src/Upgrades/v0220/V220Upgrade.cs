/*
 * Migration 220 adds two integer columns to PayrollCategory, then copies StpCategory into the new
 * Stp2Category for rows of Type 7.
 */
using FluentMigrator;
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0220
{
    [Migration(220)]
    public class V220Upgrade : VersionUpgrade
    {
        public const string TablePayrollCategory = "PayrollCategory";
        public const string ColumnStp2Category = "Stp2Category";
        public const string ColumnBackFillYear = "BackFillYear";
        /// <summary>
        /// Add new schema
        /// </summary>
        protected override void AddNewSchema()
        {
            // The default of 0 fills every existing row, so categories that the update below
            // doesn't match keep 0.
            Alter.Table(TablePayrollCategory)
                .AddColumn(ColumnStp2Category).AsInt32().NotNullable().WithDefaultValue(0);
            Alter.Table(TablePayrollCategory)
                .AddColumn(ColumnBackFillYear).AsInt32().Nullable();
        }

        /// <summary>
        /// Alter Data
        /// </summary>
        protected override void AlterData()
        {
            // Only rows with [Type]=7 are copied. The statement names Stp2Category, so it can only
            // succeed once that column exists.
            Execute.Sql("UPDATE PayrollCategory SET Stp2Category=StpCategory WHERE [Type]=7");
        }

        /// <summary>
        /// Apply constraints
        /// </summary>
        protected override void ApplyConstraints() { }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        protected override void DropObsoleteSchema() { }
    }
}
