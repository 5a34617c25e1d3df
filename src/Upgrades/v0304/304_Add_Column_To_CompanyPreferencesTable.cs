/*
 * Adds two non-null boolean columns to CompanyPreferences in AddNewSchema,
 * AutoApproveBankFeedCategory and IsSmartBankingEnabled, both defaulting to false. The remaining
 * steps are empty.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0304
{
    [Migration(304)]
    public class V304Upgrade : VersionUpgrade
    {
        public const string
            AutoApproveBankFeedCategoryColumnName = "AutoApproveBankFeedCategory",
            IsSmartBankingEnabledColumnName = "IsSmartBankingEnabled",
            CompanyPreferencesTableName = "CompanyPreferences";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // Each column is added by its own Alter call. Because the columns are not nullable,
            // existing rows take the false default.
            this.Alter.Table(CompanyPreferencesTableName)
                .AddColumn(AutoApproveBankFeedCategoryColumnName)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);

            // Starting at false means every existing preferences row has this setting off until it
            // is changed.
            this.Alter.Table(CompanyPreferencesTableName)
                .AddColumn(IsSmartBankingEnabledColumnName)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {

        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {

        }
    }
}
