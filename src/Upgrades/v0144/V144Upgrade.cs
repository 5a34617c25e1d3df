/*
 * Migration 144 only changes data. For each listed pair of table and foreign-amount column, it
 * sets a null foreign amount to zero where the matching base amount column is not null. Each pair
 * becomes one UPDATE statement built by SetColumnDefaultValue and passed to Execute.Sql. The
 * statements are issued in call order, and the other three phases are empty. Rows where both the
 * foreign and base amounts are null are left untouched. Running the statements again changes
 * nothing, because the nulls they target are already gone.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0144
{
    [FluentMigrator.Migration(144)]
    public class V144Upgrade : VersionUpgrade
    {
        /// <summary>
        /// These names are interpolated into the SQL text unchanged, so each must match the
        /// database table or column name exactly.
        /// </summary>
        public static string BusinessEventTable = "BusinessEvent";
        public static string PurchaseOrderTable = "PurchaseOrder";
        public static string SaleOrderTable = "SaleOrder";
        public static string SaleOrderLineTable = "SaleOrderLine";
        public static string SaleOrderLineTemplateTable = "SaleOrderLineTemplate";
        public static string SaleQuoteLineTable = "SaleQuoteLine";
        public static string SaleQuoteLineTemplateTable = "SaleQuoteLineTemplate";
        public static string PurchaseOrderLineTable = "PurchaseOrderLine";
        public static string PurchaseOrderLineTemplateTable = "PurchaseOrderLineTemplate";
        public static string PurchaseQuoteLineTable = "PurchaseQuoteLine";
        public static string PurchaseQuoteLineTemplateTable = "PurchaseQuoteLineTemplate";

        public static string AllocatedAmountColumn = "AllocatedAmount";
        public static string AllocatedAmountForeignColumn = "AllocatedAmountForeign";
        public static string AmountColumn = "Amount";
        public static string AmountForeignColumn = "AmountForeign";
        public static string UnitAmountColumn = "UnitAmount";
        public static string UnitAmountForeignColumn = "UnitAmountForeign";
        public static string AppliedAmountColumn = "AppliedAmount";
        public static string AppliedAmountForeignColumn = "AppliedAmountForeign";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            // Backfill null foreign amounts with zero where the base amount is set
            SetColumnDefaultValue(BusinessEventTable, AllocatedAmountForeignColumn, AllocatedAmountColumn);
            SetColumnDefaultValue(PurchaseOrderTable, AllocatedAmountForeignColumn, AllocatedAmountColumn);
            SetColumnDefaultValue(SaleOrderTable, AllocatedAmountForeignColumn, AllocatedAmountColumn);
            SetColumnDefaultValue(PurchaseOrderLineTable, AmountForeignColumn, AmountColumn);
            SetColumnDefaultValue(PurchaseOrderLineTemplateTable, AmountForeignColumn, AmountColumn);
            SetColumnDefaultValue(PurchaseQuoteLineTable, AmountForeignColumn, AmountColumn);
            SetColumnDefaultValue(PurchaseQuoteLineTemplateTable, AmountForeignColumn, AmountColumn);
            SetColumnDefaultValue(SaleOrderLineTemplateTable, AmountForeignColumn, AmountColumn);
            SetColumnDefaultValue(SaleQuoteLineTemplateTable, AmountForeignColumn, AmountColumn);
            // The third group pairs UnitAmountForeign with UnitAmount rather than the Amount
            // columns used above.
            SetColumnDefaultValue(SaleOrderLineTable, UnitAmountForeignColumn, UnitAmountColumn);
            SetColumnDefaultValue(SaleOrderLineTemplateTable, UnitAmountForeignColumn, UnitAmountColumn);
            SetColumnDefaultValue(PurchaseOrderLineTemplateTable, UnitAmountForeignColumn, UnitAmountColumn);
            SetColumnDefaultValue(SaleQuoteLineTable, UnitAmountForeignColumn, UnitAmountColumn);
            SetColumnDefaultValue(SaleQuoteLineTemplateTable, UnitAmountForeignColumn, UnitAmountColumn);

            // Backfill remaining null AppliedAmountForeign with zero
            SetColumnDefaultValue(BusinessEventTable, AppliedAmountForeignColumn, AppliedAmountColumn);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        /// <summary>
        /// Builds the statement by string interpolation, with the table name bracketed and the
        /// column names bare. For example, (SaleOrder, AllocatedAmountForeign, AllocatedAmount)
        /// with the default 0m yields: UPDATE [SaleOrder] SET AllocatedAmountForeign = 0 WHERE
        /// AllocatedAmountForeign IS NULL AND AllocatedAmount IS NOT NULL.
        /// </summary>
        private void SetColumnDefaultValue(string tableName, string columnName, string matchColumn, decimal defaultValue = 0m)
        {
            Execute.Sql($"UPDATE [{tableName}] SET {columnName} = {defaultValue} WHERE {columnName} IS NULL AND {matchColumn} IS NOT NULL");
        }
    }
}
