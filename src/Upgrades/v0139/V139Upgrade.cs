/*
 * Migration 139 reworks how currencies are stored. It adds a nullable three-character
 * ForeignCurrencyCode column, each with an ascending index, to business events, journal
 * transactions, and the order and quote tables with their templates. It also gives business event
 * lines gain/loss account and amount columns. It then strips the Currency table of its indexes,
 * account foreign keys, and its format, account and flag columns. Next it clears ForeignCurrencyId
 * references in five tables, empties Currency, and rebuilds it around a unique Code with Name,
 * manual and retrieved exchange rates and an IsActive flag. Nearly all of this sits in
 * AddNewSchema; ApplyConstraints only links the new gain/loss account column to Account.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0139
{
    [Migration(139)]
    public class V139Upgrade : VersionUpgrade
    {
        #region Constant
        /// <summary>
        /// Width of every ForeignCurrencyCode column and of Currency.Code; the raw ALTER COLUMN
        /// statement that makes Code NOT NULL repeats this width as NVARCHAR(3), so the two must
        /// change together.
        /// </summary>
        private const int CurrencyCodeStringSize = 3;
        /// <summary>
        /// Width of Currency.Name; the raw ALTER COLUMN statement that makes Name NOT NULL repeats
        /// it as NVARCHAR(50).
        /// </summary>
        private const int CurrencyNameStringSize = 50;
        #endregion

        #region Variable
        /// <summary>
        /// Table names used by the schema steps below; Account is touched only as the target of the
        /// gain/loss foreign key.
        /// </summary>
        public static string AccountTable = "Account";
        public static string BusinessEventTable = "BusinessEvent";
        public static string BusinessEventLineTable = "BusinessEventLine";
        public static string BusinessEventTemplateTable = "BusinessEventTemplate";
        public static string JournalTransactionTable = "JournalTransaction";
        public static string PurchaseOrderTable = "PurchaseOrder";
        public static string PurchaseOrderTemplateTable = "PurchaseOrderTemplate";
        public static string PurchaseQuoteTable = "PurchaseQuote";
        public static string PurchaseQuoteTemplateTable = "PurchaseQuoteTemplate";
        public static string SaleOrderTable = "SaleOrder";
        public static string SaleOrderTemplateTable = "SaleOrderTemplate";
        public static string SaleQuoteTable = "SaleQuote";
        public static string SaleQuoteTemplateTable = "SaleQuoteTemplate";

        /// <summary>
        /// Currency is emptied and rebuilt in AddNewSchema rather than converted row by row.
        /// </summary>
        public static string CurrencyTable = "Currency";

        /// <summary>
        /// ForeignCurrencyCode is added as a plain nullable string; no foreign key ties it to
        /// Currency.Code in this migration.
        /// </summary>
        public static string ForeignCurrencyCodeColumn = "ForeignCurrencyCode";
        /// <summary>
        /// CurrencyExchangeRate is retyped on business events, orders and quotes but removed from
        /// JournalTransaction.
        /// </summary>
        public static string CurrencyExchangeRateColumn = "CurrencyExchangeRate";
        public static string GainLossAccountIdColumn = "GainLossAccountId";
        public static string GainLossAmountColumn = "GainLossAmount";
        #endregion

        protected override void AddNewSchema()
        {
            // Each header table gets the code column plus an ascending index on it. The paired
            // AlterColumn turns its existing exchange-rate column into a nullable decimal with 19
            // digits, 8 after the point, so a rate such as 1.23456789 fits exactly.
            Alter.Table(BusinessEventTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            Alter.Table(BusinessEventTable).AlterColumn(CurrencyExchangeRateColumn).AsDecimal(19, 8).Nullable();
            AddIndex(BusinessEventTable, ForeignCurrencyCodeColumn).Ascending();

            // The gain/loss columns are nullable, so existing lines need no values. The account id
            // gets its foreign key only in ApplyConstraints. The amount keeps 6 decimal places,
            // not the 8 used for rates.
            Alter.Table(BusinessEventLineTable).AddColumn(GainLossAccountIdColumn).AsInt32().Nullable();
            Alter.Table(BusinessEventLineTable).AddColumn(GainLossAmountColumn).AsDecimal(19, 6).Nullable();

            // Templates get the code column and its index but no exchange-rate change.
            Alter.Table(BusinessEventTemplateTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            AddIndex(BusinessEventTemplateTable, ForeignCurrencyCodeColumn).Ascending();

            // JournalTransaction loses its exchange-rate column, and only the currency code is
            // added in its place.
            Delete.Column(CurrencyExchangeRateColumn).FromTable(JournalTransactionTable);
            Alter.Table(JournalTransactionTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            AddIndex(JournalTransactionTable, ForeignCurrencyCodeColumn).Ascending();

            Alter.Table(PurchaseOrderTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            Alter.Table(PurchaseOrderTable).AlterColumn(CurrencyExchangeRateColumn).AsDecimal(19, 8).Nullable();
            AddIndex(PurchaseOrderTable, ForeignCurrencyCodeColumn).Ascending();
            Alter.Table(PurchaseOrderTemplateTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            AddIndex(PurchaseOrderTemplateTable, ForeignCurrencyCodeColumn).Ascending();

            Alter.Table(PurchaseQuoteTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            Alter.Table(PurchaseQuoteTable).AlterColumn(CurrencyExchangeRateColumn).AsDecimal(19, 8).Nullable();
            AddIndex(PurchaseQuoteTable, ForeignCurrencyCodeColumn).Ascending();
            Alter.Table(PurchaseQuoteTemplateTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            AddIndex(PurchaseQuoteTemplateTable, ForeignCurrencyCodeColumn).Ascending();

            Alter.Table(SaleOrderTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            Alter.Table(SaleOrderTable).AlterColumn(CurrencyExchangeRateColumn).AsDecimal(19, 8).Nullable();
            AddIndex(SaleOrderTable, ForeignCurrencyCodeColumn).Ascending();
            Alter.Table(SaleOrderTemplateTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            AddIndex(SaleOrderTemplateTable, ForeignCurrencyCodeColumn).Ascending();

            Alter.Table(SaleQuoteTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            Alter.Table(SaleQuoteTable).AlterColumn(CurrencyExchangeRateColumn).AsDecimal(19, 8).Nullable();
            AddIndex(SaleQuoteTable, ForeignCurrencyCodeColumn).Ascending();
            Alter.Table(SaleQuoteTemplateTable).AddColumn(ForeignCurrencyCodeColumn).AsString(CurrencyCodeStringSize).Nullable();
            AddIndex(SaleQuoteTemplateTable, ForeignCurrencyCodeColumn).Ascending();

            // These indexes cover Currency columns deleted further down and are dropped first,
            // because SQL Server will not drop a column an index still uses. IfExists lets this
            // run where some of them were never created.
            Delete.Index("IX_Currency_AssetAccountForGivingDeposits").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_AssetAccountForTrackingReceivables").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_BankAccountForCustomerReceipts").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_BankAccountForPayingBills").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_ExpenseAccountForGivingDiscounts").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_ExpenseAccountForPayingFreight").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_ExpenseAccountForPayingLateCharges").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_ExpenseAccountForTakingDiscounts").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_IncomeAccountForChargingFreight").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_IncomeAccountForTakingLateCharges").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_LiabilityAccountForItemReceipts").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_LiabilityAccountForTakingDeposits").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_LiabilityAccountForTrackingPayables").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_IsVisible").IfExists().OnTable(CurrencyTable);
            Delete.Index("IX_Currency_IsSystem").IfExists().OnTable(CurrencyTable);

            // The account foreign keys must also go before their columns. Unlike the index
            // deletes, these have no IfExists guard, so a database missing any one of these keys
            // makes the migration fail here.
            Delete.ForeignKey("FK_Currency_Account_TrackingReceivables").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_CustomerReceipts").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_ChargingFreight").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_TakingDeposits").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_GivingDiscounts").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_TakingLateCharges").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_TrackingPayables").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_PayingBills").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_ItemReceipts").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_PayingFreight").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_GivingDeposits").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_TakingDiscounts").OnTable(CurrencyTable);
            Delete.ForeignKey("FK_Currency_Account_PayingLateCharges").OnTable(CurrencyTable);

            // Formatting settings and the single ExchangeRate column leave Currency; rates come
            // back below as separate manual and retrieved values with their own timestamps.
            Delete.Column("CurrencyFormatCode").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatName").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatSymbol").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatPositionOfCurrencySymbol").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatNegativeNumberFormat").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatDecimalSymbol").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatDisplayLeadingZeros").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatNumberOfDigitsAfterDecimal").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatDigitGroupingSymbol").FromTable(CurrencyTable);
            Delete.Column("CurrencyFormatNumberOfDigitsInGroup").FromTable(CurrencyTable);
            Delete.Column("ExchangeRate").FromTable(CurrencyTable);

            // Per-currency account assignments, whose foreign keys and indexes were removed above.
            Delete.Column("AssetAccountForTrackingReceivables").FromTable(CurrencyTable);
            Delete.Column("BankAccountForCustomerReceipts").FromTable(CurrencyTable);
            Delete.Column("IncomeAccountForChargingFreight").FromTable(CurrencyTable);
            Delete.Column("LiabilityAccountForTakingDeposits").FromTable(CurrencyTable);
            Delete.Column("ExpenseAccountForGivingDiscounts").FromTable(CurrencyTable);
            Delete.Column("IncomeAccountForTakingLateCharges").FromTable(CurrencyTable);
            Delete.Column("LiabilityAccountForTrackingPayables").FromTable(CurrencyTable);
            Delete.Column("BankAccountForPayingBills").FromTable(CurrencyTable);
            Delete.Column("LiabilityAccountForItemReceipts").FromTable(CurrencyTable);
            Delete.Column("ExpenseAccountForPayingFreight").FromTable(CurrencyTable);
            Delete.Column("AssetAccountForGivingDeposits").FromTable(CurrencyTable);
            Delete.Column("ExpenseAccountForTakingDiscounts").FromTable(CurrencyTable);
            Delete.Column("ExpenseAccountForPayingLateCharges").FromTable(CurrencyTable);

            // IsVisible and IsSystem had their indexes dropped above, which lets these column
            // deletes succeed.
            Delete.Column("IsLocalConversion").FromTable(CurrencyTable);
            Delete.Column("IsSystem").FromTable(CurrencyTable);
            Delete.Column("IsVisible").FromTable(CurrencyTable);

            // References to currencies are cleared in each of these tables before every Currency
            // row is deleted, so no surviving row points at a removed currency. The old links are
            // discarded, not converted to the new codes.
            Execute.Sql("UPDATE [Card] SET ForeignCurrencyId = NULL WHERE ForeignCurrencyId IS NOT NULL");
            Execute.Sql("UPDATE [Account] SET ForeignCurrencyId = NULL WHERE ForeignCurrencyId IS NOT NULL");
            Execute.Sql("UPDATE [AccountBalance] SET ForeignCurrencyId = NULL WHERE ForeignCurrencyId IS NOT NULL");
            Execute.Sql("UPDATE [AccountBudget] SET ForeignCurrencyId = NULL WHERE ForeignCurrencyId IS NOT NULL");
            Execute.Sql("UPDATE [JournalTransaction] SET ForeignCurrencyId = NULL WHERE ForeignCurrencyId IS NOT NULL");
            // With Currency empty, the columns added next need no backfill, and Code and Name can
            // become NOT NULL and Code unique without clashing with old rows.
            Execute.Sql("DELETE [Currency]");

            // Code and Name are added nullable and then tightened by the raw ALTER COLUMN
            // statements below; that succeeds only because the table was just emptied.
            Alter.Table(CurrencyTable).AddColumn("Code").AsString(CurrencyCodeStringSize).Nullable();
            Alter.Table(CurrencyTable).AddColumn("Name").AsString(CurrencyNameStringSize).Nullable();

            // Both rates default to 1 and both timestamps to the server's current date and time,
            // so an insert that omits them still satisfies NOT NULL.
            Alter.Table(CurrencyTable).AddColumn("ManualExchangeRate").AsDecimal(19, 8).NotNullable().WithDefaultValue(1);
            Alter.Table(CurrencyTable).AddColumn("ManualExchangeRateLastUpdated").AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime);
            
            Alter.Table(CurrencyTable).AddColumn("RetrievedExchangeRate").AsDecimal(19, 8).NotNullable().WithDefaultValue(1);
            Alter.Table(CurrencyTable).AddColumn("RetrievedExchangeRateLastUpdated").AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime);
            // Currencies inserted without a value for IsActive start out active.
            Alter.Table(CurrencyTable).AddColumn("IsActive").AsBoolean().NotNullable().WithDefaultValue(true);

            Execute.Sql("ALTER TABLE [Currency] ALTER COLUMN [Code] NVARCHAR(3) NOT NULL");
            Execute.Sql("ALTER TABLE [Currency] ALTER COLUMN [Name] NVARCHAR(50) NOT NULL");
            // The unique index lets each code appear only once, so inserting a second row with the
            // same three-character code is rejected.
            AddIndex(CurrencyTable, "Code").Ascending().WithOptions().Unique();


            AddTimestampColumnsToTable(CurrencyTable);
            AddUidColumnToTable(CurrencyTable);            
        }

        /// <summary>
        /// No data is converted in this step; every data change for this version runs inside
        /// AddNewSchema.
        /// </summary>
        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            // Created here, after AddNewSchema added GainLossAccountId. Each non-null value must
            // match the column named by RecordId_Column in Account, while null stays allowed.
            Create.ForeignKey("FK_BusinessEventLine_GainLossAccount").FromTable(BusinessEventLineTable).ForeignColumn(GainLossAccountIdColumn)
                .ToTable(AccountTable).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
