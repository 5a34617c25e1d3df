/*
 * Upgrade 165 adds a non-null Identifier column to Account and fills it from each account's type
 * and number. It also replaces three older indexes with composite ones on BusinessEvent,
 * JournalLine and BusinessEventLine. Each new index is created only where it is absent and each
 * old one is dropped only where it is present, so the index steps skip whatever is already in
 * place.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0165
{
    using FluentMigrator;
    using System.Data;

    [Migration(165)]
    public class V165Upgrade : VersionUpgrade
    {
        public const string TableAccount = "Account";
        public const string TableJournalLine = "JournalLine";
        public const string TableBusinessEvent = "BusinessEvent";
        public const string TableBusinessEventLine = "BusinessEventLine";
        public const string ColumnIdentifier = "Identifier";
        public const string ColumnDateOccurred = "DateOccurred";
        public const string ColumnType = "Type";
        public const string ColumnAccountRecordId = "AccountRecordId";
        public const string ColumnJournalTransactionRecordId = "JournalTransactionRecordId";
        public const string ColumnParentBusinessEventId = "ParentBusinessEventId";
        public const string ColumnAccountId = "AccountId";
        public const string ColumnCredit = "IsCredit";
        public const string ColumnAmount = "Amount";

        public const string IndexBusinessEventDateOccurredAndType = "IX_BusinessEvent_DateOccurred_Type";
        public const string IndexJournalLineAccountRecordAndJournalTransaction = "IX_JournalLine_AccountRecordId_JournalTransactionRecordId";
        public const string IndexBusinessEventLineParentBusinessEventIdAndAccountId = "IX_BusinessEventLine_ParentBusinessEventId_AccountId";

        protected override void AddNewSchema()
        {
            // The empty-string default gives existing rows a value, so the NOT NULL column can be
            // added; AlterData then overwrites it.
            Alter.Table(TableAccount).AddColumn(ColumnIdentifier).AsString(Default_String_Size).NotNullable().WithDefaultValue("");

            // Add new indices
            Create.Index(IndexBusinessEventDateOccurredAndType)
                    .OnTable(TableBusinessEvent)
                        .OnColumn(ColumnDateOccurred).Ascending()
                        .OnColumn(ColumnType).Ascending()
                        .WithOptions().IfNotExists();

            // The builder is kept in a variable so the columns can be finished differently for
            // each engine before the options are applied.
            var indexSyntax = Create.Index(IndexJournalLineAccountRecordAndJournalTransaction)
                                .OnTable(TableJournalLine)
                                    .OnColumn(ColumnAccountRecordId).Ascending()
                                    .OnColumn(ColumnJournalTransactionRecordId).Ascending();

            // On SQL CE, Amount and IsCredit become extra key columns; on other engines they are
            // included non-key columns, so the index covers them either way.
            if (this.IsSqlCe)
            {
                // Cannot include in Sqlce
                indexSyntax.OnColumn(ColumnAmount).Ascending()
                           .OnColumn(ColumnCredit).Ascending();
            }
            else
            {
                indexSyntax.Include(ColumnAmount).Include(ColumnCredit);
            }

            indexSyntax.WithOptions().IfNotExists();

            Create.Index(IndexBusinessEventLineParentBusinessEventIdAndAccountId)
                  .OnTable(TableBusinessEventLine)
                    .OnColumn(ColumnParentBusinessEventId).Ascending()
                    .OnColumn(ColumnAccountId).Ascending()
                    .WithOptions().IfNotExists();
        }

        protected override void AlterData()
        {
            // We need to populate Identifier column with AcctType-AccountNumber4digit format, for example: "EX-0200".
            const string sqlCommand = @"UPDATE [Account] SET [Identifier] = CAST(AcctType AS NVARCHAR(2)) + '-' + SUBSTRING('0000', 1, 4 - (LEN(CAST(AccountNumber AS NVARCHAR(4))))) + CAST(AccountNumber AS NVARCHAR(4));";
            // AccountNumber 5 has a LEN of 1, so SUBSTRING returns '000' and the number part
            // becomes 0005; a four-digit number gets no padding.
            Execute.Sql(sqlCommand);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
            // Each drop checks for its index when it runs, so a file that lacks the index is left
            // as it is.
            Delete.Index("TX_BusinessEvent_Type").IfExists().OnTable(TableBusinessEvent);
            Delete.Index("IX_JournalLine_AccountRecordId").IfExists().OnTable(TableJournalLine);
            Delete.Index("IXC_BusinessEventLine_ParentBusinessEventId").IfExists().OnTable(TableBusinessEventLine);
        }
    }
}
