/*
 * Migration 158 adds a non-null IsStpRegistered flag to CompanyPreferences, with existing rows
 * defaulting to false, then sets the Rate of every TaxCode row whose TaxCodeType is 8 to 47.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0158
{
    using FluentMigrator;

    [Migration(158)]
    public class V158Upgrade : VersionUpgrade
    {
        public const string TableCompanyPreferences = "CompanyPreferences";
        public const string IsStpRegistered = "IsStpRegistered";
        public const short NoABN_TFN_TaxCodeType = 8;//NoABNorTFN_Rate

        protected override void AddNewSchema()
        {
            this.Alter.Table(TableCompanyPreferences)
                .AddColumn(IsStpRegistered).AsBoolean().NotNullable().WithDefaultValue(false);
        }

        protected override void AlterData()
        {
            // The SQL is built only from literals and constants, producing UPDATE TaxCode SET
            // Rate=47 WHERE TaxCodeType=8.
            string sql = string.Format("UPDATE {0} SET {1}=47 WHERE {2}={3}", "TaxCode", "Rate", "TaxCodeType", NoABN_TFN_TaxCodeType);
            this.Execute.Sql(sql);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
