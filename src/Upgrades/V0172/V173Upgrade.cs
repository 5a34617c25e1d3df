using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0172
{
    /// <summary>
    /// RC-32419: Replaces the composite index on BusinessEventLine
    /// (Type, ParentBusinessEventId) with a single-column index on
    /// BusinessEventLine.Type, and replaces the JournalTransaction
    /// (BusinessEventId, DateOccurred) index with a single-column index on
    /// JournalTransaction.BusinessEventId.
    ///
    /// SQL CE: the foreign key FK_JournalTransaction_BusinessEvent is dropped
    /// and recreated after the index changes.
    /// </summary>
    [Migration(173)]
    public class V173Upgrade : VersionUpgrade
    {
        public const string TableBusinessEventLine = "BusinessEventLine";
        public const string TableJournalTransaction = "JournalTransaction";
        public const string TableBusinessEvent = "BusinessEvent";

        public const string ColumnType = "Type";
        public const string ColumnBusinessEventId = "BusinessEventId";
        public const string ColumnRecordId = "RecordId";

        /// <summary>
        /// These names must match the indexes in the database exactly, or the IfExists and
        /// IfNotExists checks will not find them.
        /// </summary>
        public const string IndexBusinessEventLineType = "TX_BusinessEventLine_Type";
        public const string IndexBusinessEventLineTypeParentBusinessEventId
            = "TX_BusinessEventLine_Type_ParentBusinessEventId";
        public const string IndexJournalTransactionBusinessEventId = "IX_JournalTransaction_BusinessEventId";
        public const string IndexJournalTransactionBusinessEventIdDateOccurred
            = "IX_JournalTransaction_BusinessEventId_DateOccurred";

        public const string ForeignKeyJournalTransactionToBusinessEvent
            = "FK_JournalTransaction_BusinessEvent";

        /// <summary>
        /// New single-column index on BusinessEventLine.Type. New index on
        /// JournalTransaction.BusinessEventId replaces (BusinessEventId,
        /// DateOccurred).
        /// </summary>
        protected override void AddNewSchema()
        {
            // IfNotExists lets the step be rerun on a database that already has this index without
            // failing.
            this.Create
                .Index(IndexBusinessEventLineType)
                .OnTable(TableBusinessEventLine)
                .OnColumn(ColumnType).Ascending()
                .WithOptions().IfNotExists();

            // Drop the (BusinessEventId, DateOccurred) index; on SQL CE the FK is recreated below.
            this.Delete.Index(IndexJournalTransactionBusinessEventIdDateOccurred)
                .IfExists()
                .OnTable(TableJournalTransaction);

            // Takes over lookups by BusinessEventId that the dropped composite index served
            // through its leading column. IfNotExists keeps reruns from failing.
            this.Create
                .Index(IndexJournalTransactionBusinessEventId)
                .OnTable(TableJournalTransaction)
                .OnColumn(ColumnBusinessEventId).Ascending()
                .WithOptions().IfNotExists();

            // Only SQL CE drops and recreates the foreign key. Other databases keep it as it is.
            if (this.IsSqlCe)
            {
                // There is no IfExists here, so on SQL CE this step expects the foreign key to be
                // present and fails otherwise.
                this.Delete
                    .ForeignKey(ForeignKeyJournalTransactionToBusinessEvent)
                    .OnTable(TableJournalTransaction);

                // Recreated with the same name and columns. Rule.None means deleting or updating a
                // BusinessEvent is not cascaded to its journal transactions.
                this.Create
                    .ForeignKey(ForeignKeyJournalTransactionToBusinessEvent)
                    .FromTable(TableJournalTransaction)
                    .ForeignColumn(ColumnBusinessEventId)
                    .ToTable(TableBusinessEvent)
                    .PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(System.Data.Rule.None);
            }
        }

        /// <summary>
        /// No data transformation is required. Rows in BusinessEventLine and
        /// JournalTransaction are untouched.
        /// </summary>
        protected override void AlterData()
        {
            // No row data is moved or rewritten. No data transformation is required.
        }

        /// <summary>
        /// No constraints are applied in this step.
        /// </summary>
        protected override void ApplyConstraints()
        {
            // No constraint changes in this step.
        }

        /// <summary>
        /// Drop the obsolete composite index on BusinessEventLine.
        /// The (BusinessEventId, DateOccurred) index on JournalTransaction is
        /// already removed in <see cref="AddNewSchema"/>.
        /// </summary>
        protected override void DropObsoleteSchema()
        {
            // IfExists lets this run on databases where the composite index is already gone.
            this.Delete.Index(IndexBusinessEventLineTypeParentBusinessEventId)
                .IfExists()
                .OnTable(TableBusinessEventLine);
        }
    }
}
