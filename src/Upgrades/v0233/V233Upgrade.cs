/*
 * Migration 233 adds a nullable integer BusinessEntityType column to CompanyInfo. No default or
 * data step fills it, so existing rows start with NULL.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0233
{
    [Migration(233)]
    public class V233Upgrade : VersionUpgrade
    {
        public const string TableCompanyInfo = "CompanyInfo";
        public const string ColumnBusinessEntityType = "BusinessEntityType";

        protected override void AddNewSchema()
        {
            Alter.Table(TableCompanyInfo).AddColumn(ColumnBusinessEntityType).AsInt32().Nullable();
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
