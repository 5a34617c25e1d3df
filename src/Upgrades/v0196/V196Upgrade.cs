/*
 * Makes SaleQuote.Status a non-nullable integer that defaults to 0 and adds the PreviousStatus and
 * DeclinedReason columns. It then sets Status to 3 for quotes that a BusinessEvent references.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0196
{

    [Migration(196)]
    public class V196Upgrade : VersionUpgrade
    {
        public const string SaleQuoteTable = "SaleQuote";
        public const string StatusColumn = "Status";
        public const string PreviousStatusColumn = "PreviousStatus";
        public const string DeclinedReasonColumn = "DeclinedReason";
        public const string Index = "IX_SaleQuote_DateOccurred_Status";

        protected override void AddNewSchema()
        {
            // Null statuses must become 0 before the NOT NULL change below, or that change fails
            // on existing rows.
            Execute.Sql(@"UPDATE [SaleQuote] SET [Status]=0 WHERE [Status] IS NULL");
            Execute.Sql(@"ALTER TABLE [SaleQuote] ADD CONSTRAINT SaleQuote_Status_Default DEFAULT 0 FOR [Status]");
            // The index covering Status is dropped first because SQL Server will not alter a
            // column that an index uses. It is recreated afterwards with the same name and
            // columns.
            Execute.Sql($@"DROP INDEX [SaleQuote].[IX_SaleQuote_DateOccurred_Status]");
            Execute.Sql($@"ALTER TABLE [SaleQuote] ALTER COLUMN [Status] INTEGER NOT NULL");
            Execute.Sql(@"CREATE INDEX [IX_SaleQuote_DateOccurred_Status] ON [SaleQuote] ([DateOccurred], [Status])");

            Alter.Table(SaleQuoteTable).AddColumn(PreviousStatusColumn).AsInt32().NotNullable().WithDefaultValue(0);
            Alter.Table(SaleQuoteTable).AddColumn(DeclinedReasonColumn).AsString(2000).Nullable();
        }
        
        protected override void AlterData()
        {
                // Any quote whose RecordID appears as a non-null SourceSaleQuoteId gets Status 3,
                // overriding the 0 set earlier.
                Execute.Sql($"UPDATE SaleQuote SET [Status]=3 WHERE RecordID IN (SELECT SourceSaleQuoteId from BusinessEvent WHERE SourceSaleQuoteId IS NOT NULL)");
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
