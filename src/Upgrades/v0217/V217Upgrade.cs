/*
 * Migration 217 adds a PostalAddress column to CompanyInfo. Through raw SQL it makes Address a
 * nullable 256-character column, and gives it an empty-string default only on SQL Server Compact.
 */
using FluentMigrator;
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0217
{
    [Migration(217)]
    public class V217Upgrade : VersionUpgrade
    {
        public const string TableCompanyInfo = "CompanyInfo";
        public const string ColumnPostalAddress = "PostalAddress";
        public const string ColumnAddress = "Address";

        protected override void AddNewSchema()
        {
            // The column allows null, but rows inserted without a value get an empty string from
            // the default.
            Alter.Table(TableCompanyInfo)
                .AddColumn(ColumnPostalAddress).AsString(256).Nullable().WithDefaultValue("");
        }

        /// <summary>
        /// Alter Data
        /// </summary>
        protected override void AlterData() { }

        /// <summary>
        /// Apply constraints
        /// </summary>
        protected override void ApplyConstraints() 
        {
            Execute.Sql("ALTER TABLE [CompanyInfo] ALTER COLUMN [Address] NVARCHAR(256) NULL");

            if (IsSqlCe)
            {
                // This default statement runs only when IsSqlCe is true. On other databases,
                // Address keeps whatever default it had.
                Execute.Sql("ALTER TABLE [CompanyInfo] ALTER COLUMN [Address] SET DEFAULT ('')");
            }
        }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        protected override void DropObsoleteSchema() { }
    }
}
