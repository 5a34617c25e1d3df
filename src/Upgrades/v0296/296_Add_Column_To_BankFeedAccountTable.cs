/*
 * Adds two non-null boolean columns in AddNewSchema: IsLinkedAccountAutoCreated on
 * BankFeedAccount, defaulting to false, and IsBankFeedCategorySuggested on CompanyPreferences,
 * defaulting to true. The base Up then runs the other three steps, which are empty.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0296
{
    [Migration(296)]
    public class V296Upgrade : VersionUpgrade
    {
        public const string    
            BankFeedAccountTableName = "BankFeedAccount",
            IsLinkedAccountAutoCreatedColumnName = "IsLinkedAccountAutoCreated",
            CompanyPreferencesTableName = "CompanyPreferences",
            IsBankFeedCategorySuggestedColumnName = "IsBankFeedCategorySuggested";


        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // A non-null column added to a table that already has rows needs this default, and
            // those existing rows take its value of false.
            this.Alter.Table(BankFeedAccountTableName)
                .AddColumn(IsLinkedAccountAutoCreatedColumnName)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);

            // Here the default is true, so existing company preferences start with the suggestion
            // on.
            this.Alter.Table(CompanyPreferencesTableName)
                .AddColumn(IsBankFeedCategorySuggestedColumnName)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(true);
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
