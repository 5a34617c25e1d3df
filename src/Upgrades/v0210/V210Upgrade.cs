/*
 * Migration 210 adds an ANZSICCode column to CompanyInfo; the other three overrides are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0210
{
    [Migration(210)] // Upgrading to 26.5
    public class V210Upgrade : VersionUpgrade
    {
        public const string TableCompanyInfo = "CompanyInfo";
        public const string ColumnANZSICCode = "ANZSICCode";

        #region Overrides of VersionUpgrade

        protected override void AddNewSchema()
        {
            // The column is nullable and has no default, so existing rows get NULL; values longer
            // than 5 characters do not fit the column.
            Alter.Table(TableCompanyInfo)
                .AddColumn(ColumnANZSICCode).AsString(5).Nullable();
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
