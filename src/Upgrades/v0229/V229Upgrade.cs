/*
 * Migration 229 only changes indexes. It adds Status indexes on BankFeedTransaction and
 * JournalTransaction that carry extra columns through Include. It also replaces the JournalLine
 * index keyed on AccountId with one keyed on AccountRecordId and ReconciledDate. Its data,
 * constraint and drop steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0229
{
    [Migration(229)]
    public class V229Upgrade : VersionUpgrade
    {
        public const string BankFeedTransactionTable = "BankFeedTransaction";
        public const string IndexBankFeedTransactionStatus = "IX_BankFeedTransaction_Status";
        public const string StatusColumn = "Status";
        public const string AmountColumn = "Amount";
        public const string IsCreditColumn = "IsCredit";
        public const string DateColumn = "Date";
        public const string DescriptionColumn = "Description";

        public const string JournalTransactionTable = "JournalTransaction";
        public const string IndexJournalTransactionStatus = "IX_JournalTransaction_Status";
        public const string BusinessEventIdColumn = "BusinessEventId";
        public const string DateOccurredColumn = "DateOccurred";
        public const string Is13PeriodColumn = "Is13Period";

        public const string JournalLineTable = "JournalLine";
        public const string IndexAccountIdReconciledDate = "IX_JournalLine_AccountId_ReconciledDate";
        public const string IndexAccountRecordIdReconciledDate = "IX_JournalLine_AccountRecordId_ReconciledDate";
        public const string AccountRecordIdColumn = "AccountRecordId";
        public const string ReconciledDateColumn = "ReconciledDate";
        public const string JournalTransactionRecordIdColumn = "JournalTransactionRecordId";
        public const string AmountForeignColumn = "AmountForeign";
        public const string ClearedColumn = "Cleared";
        public const string ChangeCtrColumn = "ChangeCtr";

        protected override void AddNewSchema()
        {
            // Included columns are stored in the index leaf rows. A query that filters on Status
            // and reads only these columns can then be answered without looking up the base table.
            // Migration 234 later drops this index and rebuilds it keyed on Status and
            // TransactionCode.
            Create.Index(IndexBankFeedTransactionStatus).OnTable(BankFeedTransactionTable)
                .OnColumn(StatusColumn).Ascending()
                .Include(AmountColumn)
                .Include(IsCreditColumn)
                .Include(DateColumn)
                .Include(DescriptionColumn);

            // Created with no prior drop, so no index with this name may already exist on
            // JournalTransaction.
            Create.Index(IndexJournalTransactionStatus).OnTable(JournalTransactionTable)
                .OnColumn(StatusColumn).Ascending()
                .Include(BusinessEventIdColumn)
                .Include(DateOccurredColumn)
                .Include(DescriptionColumn)
                .Include(Is13PeriodColumn);

            // IfExists lets the drop pass on databases where the older AccountId index was never
            // created.
            Delete.Index(IndexAccountIdReconciledDate).IfExists().OnTable(JournalLineTable);
            // With AccountRecordId as the first key, the index serves lookups by account alone or
            // by account and ReconciledDate. It does not serve lookups by ReconciledDate alone.
            Create.Index(IndexAccountRecordIdReconciledDate).OnTable(JournalLineTable)
                .OnColumn(AccountRecordIdColumn).Ascending()
                .OnColumn(ReconciledDateColumn).Ascending()
                .Include(JournalTransactionRecordIdColumn)
                .Include(AmountColumn)
                .Include(AmountForeignColumn)
                .Include(IsCreditColumn)
                .Include(ClearedColumn)
                .Include(ChangeCtrColumn);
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
