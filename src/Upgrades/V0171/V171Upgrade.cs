// ReSharper disable InconsistentNaming
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0171
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order, so on an upgrade this step
    /// runs after 170 and before 172.
    /// </summary>
    [Migration(171)]
    public class V171Upgrade : VersionUpgrade
    {
        public const string TableInventoryPool = "InventoryPool";
        public const string TableJournalLine = "JournalLine";
        public const string TableJounralTransaction = "JournalTransaction";
        public const string TableItem = "Item";
        public const string TableCard = "Card";
        public const string TableBankFeedTransaction = "BankFeedTransaction";
        public const string TableCardAddress = "CardAddress";
        public const string TableTaxCodeCollectedAmount = "TaxCodeCollectedAmount";
        public const string TableTaxCodePaidAccount = "TaxCodePaidAccount";
        public const string TableJournalTransaction = "JournalTransaction";

        public const string ColumnItemId = "ItemId";
        public const string ColumnIsClosed = "IsClosed";
        public const string ColumnQuantity = "Quantity";
        public const string ColumnChangeCtr = "ChangeCtr";
        public const string ColumnRecordId = "RecordId";
        public const string ColumnAccountRecordId = "AccountRecordId";
        public const string ColumnJournalTransactionRecordId = "JournalTransactionRecordId";
        public const string ColumnAmountForeign = "AmountForeign";
        public const string ColumnIsCredit = "IsCredit";
        public const string ColumnAmount = "Amount";
        public const string ColumnDateOccurred = "DateOccurred";
        public const string ColumnIs13Period = "Is13Period";

        public const string IndexInventoryPoolItemIdIsClosed = "IX_InventoryPool_ItemId_IsClosed";
        public const string IndexJournalTransactionDateOccurred = "IX_JournalTransaction_DateOccurred";
        public const string IndexCardCardType = "IX_Card_CardType";
        public const string IndexBankFeedTransactionStatus = "IX_BankFeedTransaction_Status";
        public const string IndexCardAddress = "IXC_CardAddress";
        public const string IndexTaxCodeCollectedAccountTaxCodeId = "IX_TaxCodeCollectedAccount_TaxCodeId";
        public const string IndexTaxCodePaidAccountTaxCodeId = "IX_TaxCodePaidAccount_TaxCodeId";
        public const string IndexJournalLineJournalTransactionRecordId = "IX_JournalLine_JournalTransactionRecordId";
        public const string IndexJournalLineJournalTransactionRecordIdAccountRecordId = "IX_JournalLine_JournalTransactionRecordId_AccountRecordId";
        public const string IndexJournalTransactionBusinessEventId = "IX_JournalTransaction_BusinessEventId";

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // Keys the InventoryPool index on ItemId then IsClosed. Create.Index only records an
            // expression, so the branch below can keep adding columns to this same builder before
            // the migration runs it.
            var itemIdIsClosedIndex = Create.Index(IndexInventoryPoolItemIdIsClosed)
                .OnTable(TableInventoryPool)
                .OnColumn(ColumnItemId).Ascending()
                .OnColumn(ColumnIsClosed).Ascending();

            // On SQL CE, Quantity and ChangeCtr are appended as trailing key columns; elsewhere
            // they are stored as non-key included columns. Either way a lookup by ItemId and
            // IsClosed can read both values from the index itself.
            if (this.IsSqlCe)
            {
                itemIdIsClosedIndex.OnColumn(ColumnQuantity).Ascending()
                    .OnColumn(ColumnChangeCtr).Ascending();
            }
            else
            {
                itemIdIsClosedIndex.Include(ColumnQuantity)
                    .Include(ColumnChangeCtr);
            }

            // IfNotExists leaves an existing index of this name untouched, even if its columns
            // differ, so running the step twice is harmless.
            itemIdIsClosedIndex.WithOptions().IfNotExists();

            // Dropping the DateOccurred index first is what lets the rebuilt definition with
            // Is13Period take effect; with IfNotExists alone, an older index under this name would
            // stay as it was.
            Delete.Index(IndexJournalTransactionDateOccurred)
                .IfExists()
                .OnTable(TableJournalTransaction);

            var dateOccurredIndex = Create.Index(IndexJournalTransactionDateOccurred)
                .OnTable(TableJournalTransaction)
                .OnColumn(ColumnDateOccurred).Ascending();

            // Same platform split as above: Is13Period is a second key column on SQL CE and an
            // included column elsewhere.
            if (this.IsSqlCe)
            {
                dateOccurredIndex.OnColumn(ColumnIs13Period).Ascending();
            }
            else
            {
                dateOccurredIndex.Include(ColumnIs13Period);
            }

            dateOccurredIndex.WithOptions().IfNotExists();

            // No delete precedes this create, so if an index with this name already exists,
            // IfNotExists keeps it with whatever columns it has.
            var journalTransactionRecordIdAccountRecordIdIndexSyntax = Create.Index(IndexJournalLineJournalTransactionRecordIdAccountRecordId)
                .OnTable(TableJournalLine)
                .OnColumn(ColumnJournalTransactionRecordId).Ascending()
                .OnColumn(ColumnAccountRecordId).Ascending();

            if (this.IsSqlCe)
            {
                journalTransactionRecordIdAccountRecordIdIndexSyntax.OnColumn(ColumnAmount).Ascending()
                    .OnColumn(ColumnAmountForeign).Ascending()
                    .OnColumn(ColumnIsCredit).Ascending();
            }
            else
            {
                journalTransactionRecordIdAccountRecordIdIndexSyntax.Include(ColumnAmount)
                    .Include(ColumnAmountForeign)
                    .Include(ColumnIsCredit);
            }

            journalTransactionRecordIdAccountRecordIdIndexSyntax.WithOptions().IfNotExists();
        }

        /// <summary>
        /// Migration 171 changes no data and adds no constraints, so this phase and
        /// ApplyConstraints are left empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
            // SQL CE doesn't allow the dropping or changing of a columns data type if an index is on that column.
            if (!IsSqlCe)
            {
                // On SQL CE the CardType index is kept, so that database keeps an index that other
                // databases lose here.
                Delete.Index(IndexCardCardType)
                    .IfExists()
                    .OnTable(TableCard);
            }

            // Each remaining delete runs on every database. IfExists turns a missing index into a
            // no-op, so databases that never had one, or already dropped it, pass through.
            Delete.Index(IndexCardAddress)
                .IfExists()
                .OnTable(TableCardAddress);

            Delete.Index(IndexTaxCodeCollectedAccountTaxCodeId)
                .IfExists()
                .OnTable(TableTaxCodeCollectedAmount);

            Delete.Index(IndexTaxCodePaidAccountTaxCodeId)
                .IfExists()
                .OnTable(TableTaxCodePaidAccount);

            Delete.Index(IndexBankFeedTransactionStatus)
                .IfExists()
                .OnTable(TableBankFeedTransaction);

            // AddNewSchema builds the wider JournalLine index with JournalTransactionRecordId as
            // its leading key, so lookups on that column alone still have an index after this
            // narrower one goes.
            Delete.Index(IndexJournalLineJournalTransactionRecordId)
                .IfExists()
                .OnTable(TableJournalLine);

            // Migration 172 adds IX_JournalTransaction_BusinessEventId_DateOccurred, whose leading
            // key is BusinessEventId on this same table.
            Delete.Index(IndexJournalTransactionBusinessEventId)
                .IfExists()
                .OnTable(TableJournalTransaction);
        }
    }
}
