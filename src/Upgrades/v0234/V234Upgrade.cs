/*
 * Migration 234 reworks indexes on BusinessEvent and BankFeedTransaction and does nothing else. It
 * rebuilds IX_BusinessEvent_Type_DateOccurred with a wide set of included columns and adds
 * IX_BusinessEvent_Type keyed on Type alone. It also replaces the Status index from migration 229
 * with one keyed on Status and TransactionCode. Each rebuilt index is dropped with IfExists before
 * it is created. Expressions run in the order they are declared, so every drop precedes its
 * matching create.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0234
{
    [Migration(234)]
    public class V234Upgrade : VersionUpgrade
    {
        public const string BusinessEventTable = "BusinessEvent";
        public const string IndexBusinessEventTypeDateOccurred = "IX_BusinessEvent_Type_DateOccurred";
        public const string IndexBusinessEventType = "IX_BusinessEvent_Type";
        public const string BankFeedTransactionTable = "BankFeedTransaction";
        public const string IndexBankFeedTransactionStatus = "IX_BankFeedTransaction_Status";
        public const string IndexBankFeedTransactionStatusTransactionCode = "IX_BankFeedTransaction_Status_TransactionCode";

        public const string TypeColumn = "Type";
        public const string CardIdColumn = "CardId";
        public const string SaleOriginColumn = "SaleOrigin";
        public const string ForeignCurrencyCodeColumn = "ForeignCurrencyCode";
        public const string DateOccurredColumn = "DateOccurred";
        public const string AllocatedAmountColumn = "AllocatedAmount";
        public const string AppliedAmountColumn = "AppliedAmount";
        public const string CachedAmountColumn = "CachedAmount";
        public const string CachedTaxAmountColumn = "CachedTaxAmount";
        public const string DeliveryIntentionColumn = "DeliveryIntention";
        public const string CachedTaxAmountForeignColumn = "CachedTaxAmountForeign";
        public const string DescriptionColumn = "Description";
        public const string MemoColumn = "Memo";
        public const string PromisedDateColumn = "PromisedDate";
        public const string ReferenceForCardColumn = "ReferenceForCard";
        public const string CachedAmountForeignColumn = "CachedAmountForeign";
        public const string CachedDateClosedColumn = "CachedDateClosed";
        public const string AppliedAmountForeignColumn = "AppliedAmountForeign";
        public const string AllocatedAmountForeignColumn = "AllocatedAmountForeign";
        public const string ForeignCurrencyIdColumn = "ForeignCurrencyId";
        public const string LifecycleUIDColumn = "LifecycleUID";
        public const string UIDColumn = "UID";
        public const string ParentBusinessEventIdColumn = "ParentBusinessEventId";
        public const string SaleEventIdColumn = "SaleEventId";
        public const string AmountColumn = "Amount";
        public const string StatusColumn = "Status";
        public const string TransactionCodeColumn = "TransactionCode";
        public const string IsCreditColumn = "IsCredit";
        public const string DateColumn = "Date";

        protected override void AddNewSchema()
        {
            // The drop must come first. Creating an index under a name already in use on the table
            // fails, and IfExists keeps the drop harmless when the index is missing.
            Delete.Index(IndexBusinessEventTypeDateOccurred).IfExists().OnTable(BusinessEventTable);
            // Keys are Type then DateOccurred, so a query for one event type over a date range can
            // seek directly. The included columns let such a query read amounts, card and currency
            // data from the index alone.
            Create.Index(IndexBusinessEventTypeDateOccurred).OnTable(BusinessEventTable)
            .OnColumn(TypeColumn).Ascending()
            .OnColumn(DateOccurredColumn).Ascending()
            .Include(CardIdColumn)
            .Include(AllocatedAmountColumn)
            .Include(AppliedAmountColumn)
            .Include(CachedAmountColumn)
            .Include(CachedTaxAmountColumn)
            .Include(DeliveryIntentionColumn)
            .Include(CachedTaxAmountForeignColumn)
            .Include(DescriptionColumn)
            .Include(MemoColumn)
            .Include(PromisedDateColumn)
            .Include(ReferenceForCardColumn)
            .Include(ForeignCurrencyCodeColumn)
            .Include(CachedAmountForeignColumn)
            .Include(CachedDateClosedColumn)
            .Include(AppliedAmountForeignColumn)
            .Include(AllocatedAmountForeignColumn)
            .Include(ForeignCurrencyIdColumn);

            // No drop precedes this create, so the migration fails if IX_BusinessEvent_Type
            // already exists. DateOccurred is only included here, not a key, so this index cannot
            // seek on dates.
            Create.Index(IndexBusinessEventType).OnTable(BusinessEventTable)
            .OnColumn(TypeColumn).Ascending()
            .Include(LifecycleUIDColumn)
            .Include(UIDColumn)
            .Include(ForeignCurrencyIdColumn)
            .Include(AllocatedAmountColumn)
            .Include(AllocatedAmountForeignColumn)
            .Include(AppliedAmountColumn)
            .Include(AppliedAmountForeignColumn)
            .Include(CachedAmountColumn)
            .Include(CachedAmountForeignColumn)
            .Include(CachedTaxAmountColumn)
            .Include(CachedTaxAmountForeignColumn)
            .Include(DateOccurredColumn)
            .Include(DescriptionColumn)
            .Include(MemoColumn)
            .Include(PromisedDateColumn)
            .Include(ReferenceForCardColumn)
            .Include(ForeignCurrencyCodeColumn);

            // Removes the Status-only index built by migration 229, which the new two-column index
            // below replaces.
            Delete.Index(IndexBankFeedTransactionStatus).IfExists().OnTable(BankFeedTransactionTable);
            // Dropping the new name too lets the create below succeed on a database that already
            // has an index called IX_BankFeedTransaction_Status_TransactionCode.
            Delete.Index(IndexBankFeedTransactionStatusTransactionCode).IfExists().OnTable(BankFeedTransactionTable);

            // Status is the first key, so filters on Status alone still use this index, as they
            // did with the index it replaces.
            Create.Index(IndexBankFeedTransactionStatusTransactionCode).OnTable(BankFeedTransactionTable)
                .OnColumn(StatusColumn).Ascending()
                .OnColumn(TransactionCodeColumn).Ascending()
                .Include(AmountColumn)
                .Include(IsCreditColumn)
                .Include(DateColumn)
                .Include(DescriptionColumn);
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
