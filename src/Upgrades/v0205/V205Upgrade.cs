/*
 * Migration 205 adds a PromptForOldTaxTables flag to the UserPreferences table; only AddNewSchema
 * does any work, and the other three overrides are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0205
{
    [Migration(205)] // Upgrading to 26.5
    public class V205Upgrade : VersionUpgrade
    {
        public const string TableUserPreferences = "UserPreferences";
        public const string ColumnPromptForOldTaxTables = "PromptForOldTaxTables";

        #region Overrides of VersionUpgrade

        protected override void AddNewSchema()
        {
            // NotNullable with a default of true lets the column be added to a table that already
            // has rows, and each existing row gets true.
            Alter.Table(TableUserPreferences).AddColumn(ColumnPromptForOldTaxTables).AsBoolean().NotNullable().WithDefaultValue(true);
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
        #endregion
    }
}
