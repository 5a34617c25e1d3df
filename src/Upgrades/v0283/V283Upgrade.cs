/*
 * Adds an integer BankAccountType column with a default of 0 to AccountBankDetail, and a nullable
 * FinancialInstitutionName column sized by Default_String_Size to BankingDetails.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0283
{
    [Migration(283)]
    public class V283Upgrade : VersionUpgrade
    {
        public const string AccountBankDetailTableName = "AccountBankDetail";
        public const string BankAccountTypeColumnName = "BankAccountType";
        public const string BankingDetailsTableName = "BankingDetails";
        public const string FinancialInstitutionNameColumnName = "FinancialInstitutionName";

        protected override void AddNewSchema()
        {
            // The default of 0 applies to rows inserted without a BankAccountType value.
            Alter.Table(AccountBankDetailTableName)
                .AddColumn(BankAccountTypeColumnName).AsInt32().WithDefaultValue(0);

            Alter.Table(BankingDetailsTableName)
                .AddColumn(FinancialInstitutionNameColumnName).AsString(Default_String_Size).Nullable();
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
