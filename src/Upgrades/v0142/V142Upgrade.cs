/*
 * Redefines foreign-currency amount columns across sixteen tables as decimals with precision 19.
 * The Account column gets scale 3 and the rest get scale 6, and all but the two BusinessEvent
 * columns become not-null. AddNewSchema first runs one UPDATE per column that turns NULLs into 0,
 * then alters each column, so no NOT NULL change meets an existing NULL. After some alters it adds
 * a 0 default through raw SQL whose syntax depends on whether the target is SQL CE. The other
 * three upgrade phases are empty.
 */
using System;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Upgrades;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0142
{
    /// <summary>
    /// FluentMigrator applies this after version 141 because migrations run in ascending version
    /// order.
    /// </summary>
    [Migration(142)]
    public class V142Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Table names are interpolated inside square brackets in the raw SQL below and also passed
        /// to Alter.Table.
        /// </summary>
        public static string AccountTable = "Account";
        public static string AccountBalanceTable = "AccountBalance";
        public static string BusinessEventTable = "BusinessEvent";
        public static string CardBalanceAndHistoryTable = "CardBalanceAndHistory";
        public static string CustomerSellingDetailsTable = "CustomerSellingDetails";
        public static string SupplierBuyingDetailsTable = "SupplierBuyingDetails";
        public static string JournalLineTable = "JournalLine";
        public static string PurchaseOrderTable = "PurchaseOrder";
        public static string PurchaseOrderTemplateTable = "PurchaseOrderTemplate";
        public static string PurchaseQuoteTable = "PurchaseQuote";
        public static string PurchaseQuoteTemplateTable = "PurchaseQuoteTemplate";
        public static string SaleOrderTable = "SaleOrder";
        public static string SaleOrderTemplateTable = "SaleOrderTemplate";
        public static string SaleQuoteTable = "SaleQuote";
        public static string SaleQuoteTemplateTable = "SaleQuoteTemplate";
        public static string TaxTransactionComponentTable = "TaxTransactionComponent";
        /// <summary>
        /// Column names are interpolated without brackets; several are shared between tables, such
        /// as CachedAmountForeign in BusinessEvent and every order and quote table.
        /// </summary>
        public static string ConversionOpeningBalanceForeignColumn = "ConversionOpeningBalanceForeign";
        public static string CurrentBalanceForeignColumn = "CurrentBalanceForeign";
        public static string CachedAmountForeignColumn = "CachedAmountForeign";
        public static string CachedTaxAmountForeignColumn = "CachedTaxAmountForeign";
        public static string HistoryHighestTransactionAmountForeignColumn = "HistoryHighestTransactionAmountForeign";
        public static string HistoryHighestBalanceForeignColumn = "HistoryHighestBalanceForeign";
        public static string CreditLimitForeignColumn = "CreditLimitForeign";
        public static string AmountForeignColumn = "AmountForeign";
        public static string CalculatedTaxAmountForeignColumn = "CalculatedTaxAmountForeign";
        public static string TaxBasisAmountForeignColumn = "TaxBasisAmountForeign";
        public static string ThresholdForeignColumn = "ThresholdForeign";

        /// <summary>
        /// Both passes must stay in this order: altering a column to NotNullable while any row
        /// still holds NULL in it would fail.
        /// </summary>
        protected override void AddNewSchema()
        {
            // Set null values to 0 before making them NotNullable.

            SetColumnDefaultValue(AccountTable, ConversionOpeningBalanceForeignColumn);
            SetColumnDefaultValue(AccountBalanceTable, CurrentBalanceForeignColumn);
            SetColumnDefaultValue(BusinessEventTable, CachedAmountForeignColumn);
            SetColumnDefaultValue(BusinessEventTable, CachedTaxAmountForeignColumn);
            SetColumnDefaultValue(CardBalanceAndHistoryTable, CurrentBalanceForeignColumn);
            SetColumnDefaultValue(CardBalanceAndHistoryTable, HistoryHighestTransactionAmountForeignColumn);
            SetColumnDefaultValue(CardBalanceAndHistoryTable, HistoryHighestBalanceForeignColumn);
            SetColumnDefaultValue(CustomerSellingDetailsTable, CreditLimitForeignColumn);
            SetColumnDefaultValue(SupplierBuyingDetailsTable, CreditLimitForeignColumn);
            SetColumnDefaultValue(JournalLineTable, AmountForeignColumn);
            SetColumnDefaultValue(PurchaseOrderTable, CachedAmountForeignColumn);
            SetColumnDefaultValue(PurchaseOrderTable, CachedTaxAmountForeignColumn);
            SetColumnDefaultValue(PurchaseOrderTemplateTable, AmountForeignColumn);
            SetColumnDefaultValue(PurchaseQuoteTable, CachedAmountForeignColumn);
            SetColumnDefaultValue(PurchaseQuoteTable, CachedTaxAmountForeignColumn);
            SetColumnDefaultValue(PurchaseQuoteTemplateTable, AmountForeignColumn);
            SetColumnDefaultValue(SaleOrderTable, CachedAmountForeignColumn);
            SetColumnDefaultValue(SaleOrderTable, CachedTaxAmountForeignColumn);
            SetColumnDefaultValue(SaleOrderTemplateTable, AmountForeignColumn);
            SetColumnDefaultValue(SaleQuoteTable, CachedAmountForeignColumn);
            SetColumnDefaultValue(SaleQuoteTable, CachedTaxAmountForeignColumn);
            SetColumnDefaultValue(SaleQuoteTemplateTable, AmountForeignColumn);
            // TaxTransactionComponent has four columns zeroed, each matched by an alter at the end
            // of the method.
            SetColumnDefaultValue(TaxTransactionComponentTable, AmountForeignColumn);
            SetColumnDefaultValue(TaxTransactionComponentTable, ThresholdForeignColumn);
            SetColumnDefaultValue(TaxTransactionComponentTable, TaxBasisAmountForeignColumn);
            SetColumnDefaultValue(TaxTransactionComponentTable, CalculatedTaxAmountForeignColumn);

            // Redefine all currency columns with their new precision.
            Alter.Table(AccountTable).AlterColumn(ConversionOpeningBalanceForeignColumn).AsDecimal(19, 3).NotNullable();
            // Account's column above uses scale 3 while every other column here uses scale 6, so a
            // value such as 12.3456 is stored with three decimals there; its default is added once
            // the new definition is in place.
            AddDefaultToColumn(AccountTable, ConversionOpeningBalanceForeignColumn);

            Alter.Table(AccountBalanceTable).AlterColumn(CurrentBalanceForeignColumn).AsDecimal(19, 3).NotNullable();
            AddDefaultToColumn(AccountBalanceTable, CurrentBalanceForeignColumn);

            // The two BusinessEvent columns stay nullable even though their NULLs were zeroed
            // above, and each still gets a 0 default.
            Alter.Table(BusinessEventTable).AlterColumn(CachedAmountForeignColumn).AsDecimal(19, 6).Nullable();
            AddDefaultToColumn(BusinessEventTable, CachedAmountForeignColumn);

            Alter.Table(BusinessEventTable).AlterColumn(CachedTaxAmountForeignColumn).AsDecimal(19, 6).Nullable();
            AddDefaultToColumn(BusinessEventTable, CachedTaxAmountForeignColumn);

            // CardBalanceAndHistory's three columns each get a default right after their alter,
            // unlike the credit-limit columns that follow.
            Alter.Table(CardBalanceAndHistoryTable).AlterColumn(CurrentBalanceForeignColumn).AsDecimal(19, 6).NotNullable();
            AddDefaultToColumn(CardBalanceAndHistoryTable, CurrentBalanceForeignColumn);

            Alter.Table(CardBalanceAndHistoryTable).AlterColumn(HistoryHighestTransactionAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            AddDefaultToColumn(CardBalanceAndHistoryTable, HistoryHighestTransactionAmountForeignColumn);

            Alter.Table(CardBalanceAndHistoryTable).AlterColumn(HistoryHighestBalanceForeignColumn).AsDecimal(19, 6).NotNullable();
            AddDefaultToColumn(CardBalanceAndHistoryTable, HistoryHighestBalanceForeignColumn);

            // No default is added for either credit-limit column, nor for any order, quote or
            // template column below.
            Alter.Table(CustomerSellingDetailsTable).AlterColumn(CreditLimitForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(SupplierBuyingDetailsTable).AlterColumn(CreditLimitForeignColumn).AsDecimal(19, 6).NotNullable();

            // JournalLine's AmountForeign gets a default, while the same column name in the
            // template tables below does not.
            Alter.Table(JournalLineTable).AlterColumn(AmountForeignColumn).AsDecimal(19, 6).NotNullable();
            AddDefaultToColumn(JournalLineTable, AmountForeignColumn);

            Alter.Table(PurchaseOrderTable).AlterColumn(CachedAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(PurchaseOrderTable).AlterColumn(CachedTaxAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(PurchaseOrderTemplateTable).AlterColumn(AmountForeignColumn).AsDecimal(19, 6).NotNullable();

            Alter.Table(PurchaseQuoteTable).AlterColumn(CachedAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(PurchaseQuoteTable).AlterColumn(CachedTaxAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(PurchaseQuoteTemplateTable).AlterColumn(AmountForeignColumn).AsDecimal(19, 6).NotNullable();

            Alter.Table(SaleOrderTable).AlterColumn(CachedAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(SaleOrderTable).AlterColumn(CachedTaxAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(SaleOrderTemplateTable).AlterColumn(AmountForeignColumn).AsDecimal(19, 6).NotNullable();

            Alter.Table(SaleQuoteTable).AlterColumn(CachedAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(SaleQuoteTable).AlterColumn(CachedTaxAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(SaleQuoteTemplateTable).AlterColumn(AmountForeignColumn).AsDecimal(19, 6).NotNullable();

            // In TaxTransactionComponent only AmountForeign gets no default; the other three
            // columns do.
            Alter.Table(TaxTransactionComponentTable).AlterColumn(AmountForeignColumn).AsDecimal(19, 6).NotNullable();
            Alter.Table(TaxTransactionComponentTable).AlterColumn(ThresholdForeignColumn).AsDecimal(19, 6).NotNullable();
            AddDefaultToColumn(TaxTransactionComponentTable, ThresholdForeignColumn);
            Alter.Table(TaxTransactionComponentTable).AlterColumn(TaxBasisAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            AddDefaultToColumn(TaxTransactionComponentTable, TaxBasisAmountForeignColumn);
            Alter.Table(TaxTransactionComponentTable).AlterColumn(CalculatedTaxAmountForeignColumn).AsDecimal(19, 6).NotNullable();
            AddDefaultToColumn(TaxTransactionComponentTable, CalculatedTaxAmountForeignColumn);
        }

        /// <summary>
        /// Empty; the NULL-to-zero updates run inside AddNewSchema instead, since they must precede
        /// the column alters there.
        /// </summary>
        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
        }

        /// <summary>
        /// Nothing is dropped; every column here is altered in place rather than replaced.
        /// </summary>
        protected override void DropObsoleteSchema()
        {
        }

        /// <summary>
        /// Despite its name this sets no column default: it only writes the value into rows where
        /// the column is NULL, leaving other rows untouched, so rerunning it changes nothing. For
        /// Account and ConversionOpeningBalanceForeign with the default 0 it runs UPDATE [Account]
        /// SET ConversionOpeningBalanceForeign = 0 WHERE ConversionOpeningBalanceForeign IS NULL.
        /// </summary>
        private void SetColumnDefaultValue(string tableName, string columnName, decimal defaultValue = 0)
        {
            Execute.Sql($"UPDATE [{tableName}] SET {columnName} = {defaultValue} WHERE {columnName} IS NULL");
        }

        /// <summary>
        /// Adds a default value for future inserts, choosing syntax by IsSqlCe: SQL CE gets ALTER
        /// COLUMN ... SET DEFAULT, other servers get ADD DEFAULT ... FOR, which creates an unnamed
        /// default constraint. For JournalLine and AmountForeign on a non-CE server this yields
        /// ALTER TABLE [JournalLine] ADD DEFAULT 0 FOR AmountForeign. SQL Server rejects a second
        /// default on the same column, so the column must not already have one.
        /// </summary>
        private void AddDefaultToColumn(string tableName, string columnName, decimal defaultValue = 0)
        {
            Execute.Sql(
                IsSqlCe
                    ? $"ALTER TABLE [{tableName}] ALTER COLUMN {columnName} SET DEFAULT {defaultValue}"
                    : $"ALTER TABLE [{tableName}] ADD DEFAULT {defaultValue} FOR {columnName}");
        }
    }
}
