using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0176
{
    /// <summary>
    /// Add new column `BankFeedAccount.CountryCode` to store the bank account's country code.
    /// Add new index `BankFeedTransaction.TranslatorTransactionId`.
    /// </summary>
    [Migration(176)]
    public class V176Upgrade : VersionUpgrade
    {
        public const string CountryColumn = "CountryCode";
        public const string BankFeedAccountTable = "BankFeedAccount";
        public const string TranslatorTransactionIdColumn = "TranslatorTransactionId";
        public const string BankFeedTransactionTable = "BankFeedTransaction";

        protected override void AddNewSchema()
        {
            // Holds at most three characters. It is nullable and AlterData backfills nothing, so
            // existing accounts read null and callers must handle a missing country code.
            this.Alter
                .Table(BankFeedAccountTable)
                .AddColumn(CountryColumn)
                .AsString(3)
                .Nullable();

            // AddIndex is given only the table and column, so the index name is chosen by the
            // helper, not here.
            this.AddIndex(BankFeedTransactionTable, TranslatorTransactionIdColumn).Ascending();
        }

        protected override void AlterData()
        {
            // No data migration required.
        }

        protected override void ApplyConstraints()
        {
            // No constraints to transform.
        }

        protected override void DropObsoleteSchema()
        {
            // No drops.
        }
    }
}
