/*
 * Migration 319 adds an IsBankFeedMatchesSuggested flag to CompanyPreferences and creates two
 * tables. Each table stores a bank feed transaction id, a second id and a DismissedAtUtc time; one
 * table pairs the transaction with a business event and the other with an account. AddNewSchema
 * creates the tables, columns and indexes. ApplyConstraints then uses foreign keys to tie each id
 * column to RecordId_Column of BankFeedTransaction, BusinessEvent or Account. AlterData and
 * DropObsoleteSchema are empty.
 */
using System.Data;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0319
{
    [Migration(0319)] // Upgrading to 27.1
    public class V319Upgrade : VersionUpgrade
    {
        public const string CompanyPreferencesTableName = "CompanyPreferences";
        public const string IsBankFeedMatchesSuggestedColumnName = "IsBankFeedMatchesSuggested";
        public const string BankFeedRecordSuggestionDismissalTable = "BankFeedRecordSuggestionDismissal";
        public const string BankFeedCategorySuggestionDismissalTable = "BankFeedCategorySuggestionDismissal";
        public const string BankFeedTransactionTable = "BankFeedTransaction";
        public const string BusinessEventTable = "BusinessEvent";
        public const string AccountTable = "Account";
        public const string BankFeedTransactionIdColumn = "BankFeedTransactionId";
        public const string BusinessEventIdColumn = "BusinessEventId";
        public const string AccountIdColumn = "AccountId";
        public const string DismissedAtUtcColumn = "DismissedAtUtc";
        public const string IX_BankFeedRecordSuggestionDismissal_ChangeCtr = "IX_BankFeedRecordSuggestionDismissal_ChangeCtr";
        public const string UQ_BankFeedRecordSuggestionDismissal_BankFeedTransactionId_BusinessEventId = "UQ_BankFeedRecordSuggestionDismissal_BankFeedTransactionId_BusinessEventId";
        public const string FK_BankFeedRecordSuggestionDismissal_BankFeedTransaction = "FK_BankFeedRecordSuggestionDismissal_BankFeedTransaction";
        public const string FK_BankFeedRecordSuggestionDismissal_BusinessEvent = "FK_BankFeedRecordSuggestionDismissal_BusinessEvent";
        public const string IX_BankFeedCategorySuggestionDismissal_ChangeCtr = "IX_BankFeedCategorySuggestionDismissal_ChangeCtr";
        public const string UQ_BankFeedCategorySuggestionDismissal_BankFeedTransactionId_AccountId = "UQ_BankFeedCategorySuggestionDismissal_BankFeedTransactionId_AccountId";
        public const string FK_BankFeedCategorySuggestionDismissal_BankFeedTransaction = "FK_BankFeedCategorySuggestionDismissal_BankFeedTransaction";
        public const string FK_BankFeedCategorySuggestionDismissal_Account = "FK_BankFeedCategorySuggestionDismissal_Account";

        #region Overrides of VersionUpgrade

        /// <summary>
        /// The new flag is NotNullable with a default of true, so every existing CompanyPreferences
        /// row gets true without a data step. DismissedAtUtc has no default, so each insert into
        /// either new table must supply it.
        /// </summary>
        protected override void AddNewSchema()
        {
            //CompanyPreferences
            Alter.Table(CompanyPreferencesTableName)
                .AddColumn(IsBankFeedMatchesSuggestedColumnName).AsBoolean().NotNullable().WithDefaultValue(true);

            //BankFeedRecordSuggestionDismissal
            _ = Create.Table(BankFeedRecordSuggestionDismissalTable)
                .WithCommonColumns()
                .WithColumn(BankFeedTransactionIdColumn).AsInt32().NotNullable()
                .WithColumn(BusinessEventIdColumn).AsInt32().NotNullable()
                .WithColumn(DismissedAtUtcColumn).AsDateTime().NotNullable();
            // This index names ChangeCtr_Column, which the table chain above does not add itself,
            // so that column has to come from WithCommonColumns.
            _ = Create.Index(IX_BankFeedRecordSuggestionDismissal_ChangeCtr)
                .OnTable(BankFeedRecordSuggestionDismissalTable)
                .OnColumn(ChangeCtr_Column).Descending();
            // The index is unique over the pair. For example, rows (7, 12) and (7, 13) can
            // coexist, but inserting a second (7, 12) fails.
            _ = Create.Index(UQ_BankFeedRecordSuggestionDismissal_BankFeedTransactionId_BusinessEventId)
                .OnTable(BankFeedRecordSuggestionDismissalTable)
                .OnColumn(BankFeedTransactionIdColumn).Ascending()
                .OnColumn(BusinessEventIdColumn).Ascending()
                .WithOptions().Unique();

            //BankFeedCategorySuggestionDismissal
            _ = Create.Table(BankFeedCategorySuggestionDismissalTable)
                .WithCommonColumns()
                .WithColumn(BankFeedTransactionIdColumn).AsInt32().NotNullable()
                .WithColumn(AccountIdColumn).AsInt32().NotNullable()
                .WithColumn(DismissedAtUtcColumn).AsDateTime().NotNullable();
            // This is the same descending ChangeCtr index as on the record table, and it relies on
            // WithCommonColumns in the same way.
            _ = Create.Index(IX_BankFeedCategorySuggestionDismissal_ChangeCtr)
                .OnTable(BankFeedCategorySuggestionDismissalTable)
                .OnColumn(ChangeCtr_Column).Descending();
            // The index is unique over transaction and account, so each account can appear at most
            // once per bank feed transaction in this table.
            _ = Create.Index(UQ_BankFeedCategorySuggestionDismissal_BankFeedTransactionId_AccountId)
                .OnTable(BankFeedCategorySuggestionDismissalTable)
                .OnColumn(BankFeedTransactionIdColumn).Ascending()
                .OnColumn(AccountIdColumn).Ascending()
                .WithOptions().Unique();
        }

        protected override void AlterData()
        {
        }

        /// <summary>
        /// The foreign keys are created in this separate step, after the tables and indexes are
        /// defined. All four point at RecordId_Column of their parent table, so a dismissal row can
        /// hold only ids that exist there.
        /// </summary>
        protected override void ApplyConstraints()
        {
            //BankFeedRecordSuggestionDismissal
            Create.ForeignKey(FK_BankFeedRecordSuggestionDismissal_BankFeedTransaction)
                .FromTable(BankFeedRecordSuggestionDismissalTable)
                .ForeignColumn(BankFeedTransactionIdColumn)
                .ToTable(BankFeedTransactionTable)
                .PrimaryColumn(RecordId_Column)
                .OnDeleteOrUpdate(Rule.None);
            // Rule.None adds no cascade. The database refuses to delete or re-key a parent row
            // while dismissal rows still reference it, rather than removing or updating those
            // rows.
            Create.ForeignKey(FK_BankFeedRecordSuggestionDismissal_BusinessEvent)
                .FromTable(BankFeedRecordSuggestionDismissalTable)
                .ForeignColumn(BusinessEventIdColumn)
                .ToTable(BusinessEventTable)
                .PrimaryColumn(RecordId_Column)
                .OnDeleteOrUpdate(Rule.None);

            //BankFeedCategorySuggestionDismissal
            Create.ForeignKey(FK_BankFeedCategorySuggestionDismissal_BankFeedTransaction)
                .FromTable(BankFeedCategorySuggestionDismissalTable)
                .ForeignColumn(BankFeedTransactionIdColumn)
                .ToTable(BankFeedTransactionTable)
                .PrimaryColumn(RecordId_Column)
                .OnDeleteOrUpdate(Rule.None);
            // Both new tables reference BankFeedTransaction through the same column name, but each
            // foreign key has its own name; only the category table checks its second id against
            // Account.
            Create.ForeignKey(FK_BankFeedCategorySuggestionDismissal_Account)
                .FromTable(BankFeedCategorySuggestionDismissalTable)
                .ForeignColumn(AccountIdColumn)
                .ToTable(AccountTable)
                .PrimaryColumn(RecordId_Column)
                .OnDeleteOrUpdate(Rule.None);
        }

        protected override void DropObsoleteSchema()
        {
        }

        #endregion
    }
}
