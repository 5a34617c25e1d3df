namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0190
{
    using System.Runtime.CompilerServices;
    using FluentMigrator;

    /// <summary>
    /// This class executes post and pre build upgrade required for the 2026.X version
    /// </summary>
    [Migration(191)]
    public class V191Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Holds the comment column
        /// </summary>
        public const string CommentColumn = "Comment";

        /// <summary>
        /// Holds the description column
        /// </summary>
        public const string DescriptionColumn = "Description";

        /// <summary>
        /// Holds the Business event table name
        /// </summary>
        public const string BusinessEventTable = "BusinessEvent";

        /// <summary>
        /// Holds the Business event template table name
        /// </summary>
        public const string BusinessEventTemplateTable = "BusinessEventTemplate";

        /// <summary>
        /// Holds the Purchase order table name
        /// </summary>
        public const string PurchaseOrderTable = "PurchaseOrder";

        /// <summary>
        /// Holds the Purchase order template table name
        /// </summary>
        public const string PurchaseOrderTemplateTable = "PurchaseOrderTemplate";

        /// <summary>
        /// Holds the Purchase quote table name
        /// </summary>
        public const string PurchaseQuoteTable = "PurchaseQuote";

        /// <summary>
        /// Holds the Purchase quote template table name
        /// </summary>
        public const string PurchaseQuoteTemplateTable = "PurchaseQuoteTemplate";

        /// <summary>
        /// Holds the sale order table name
        /// </summary>
        public const string SaleOrderTable = "SaleOrder";

        /// <summary>
        /// Holds the sale order template table name
        /// </summary>
        public const string SaleOrderTemplateTable = "SaleOrderTemplate";

        /// <summary>
        /// Holds the sale quote table name
        /// </summary>
        public const string SaleQuoteTable = "SaleQuote";

        /// <summary>
        /// Holds the sale quote template table name
        /// </summary>
        public const string SaleQuoteTemplateTable = "SaleQuoteTemplate";

        /// <summary>
        /// Holds the business event line table name
        /// </summary>
        public const string BusinessEventLineTable = "BusinessEventLine";

        /// <summary>
        /// Holds the Business event line template table name
        /// </summary>
        public const string BusinessEventLineTemplateTable = "BusinessEventLineTemplate";

        /// <summary>
        /// Holds the Purchase order line table name
        /// </summary>
        public const string PurchaseOrderLineTable = "PurchaseOrderLine";

        /// <summary>
        /// Holds the Purchase order line template table name
        /// </summary>
        public const string PurchaseOrderLineTemplateTable = "PurchaseOrderLineTemplate";

        /// <summary>
        /// Holds the Purchase quote line table name
        /// </summary>
        public const string PurchaseQuoteLineTable = "PurchaseQuoteLine";

        /// <summary>
        /// Holds the Purchase quote line template table name
        /// </summary>
        public const string PurchaseQuoteLineTemplateTable = "PurchaseQuoteLineTemplate";

        /// <summary>
        /// Holds the sale order line table name
        /// </summary>
        public const string SaleOrderLineTable = "SaleOrderLine";

        /// <summary>
        /// Holds the sale order line template table name
        /// </summary>
        public const string SaleOrderLineTemplateTable = "SaleOrderLineTemplate";

        /// <summary>
        /// Holds the sale quote line table name
        /// </summary>
        public const string SaleQuoteLineTable = "SaleQuoteLine";

        /// <summary>
        /// Holds the sale quote line template table name
        /// </summary>
        public const string SaleQuoteLineTemplateTable = "SaleQuoteLineTemplate";

        /// <summary>
        /// Use this to add new tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // Widens or redefines the Comment column on every document header table and its
            // template table. AlterColumn restates the whole column definition, so Nullable() is
            // repeated on every line to keep existing null comments valid. The new length of 2000
            // must hold every value already stored in these columns.
            Alter.Table(BusinessEventTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            // Each document table and its template table are kept at the same length. Changing one
            // without the other lets a value fit in one table but not the other when it is copied
            // between them.
            Alter.Table(BusinessEventTemplateTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(PurchaseOrderTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(PurchaseOrderTemplateTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(PurchaseQuoteTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(PurchaseQuoteTemplateTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(SaleOrderTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(SaleOrderTemplateTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(SaleQuoteTable).AlterColumn(CommentColumn).AsString(2000).Nullable();
            Alter.Table(SaleQuoteTemplateTable).AlterColumn(CommentColumn).AsString(2000).Nullable();

            // Line tables use a Description length of 1000, half the header Comment length. Each
            // line table is paired with its template table, and both must keep the same size.
            // Nullable() is restated for the same reason as the Comment columns above.
            Alter.Table(BusinessEventLineTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(BusinessEventLineTemplateTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(PurchaseOrderLineTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(PurchaseOrderLineTemplateTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(PurchaseQuoteLineTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(PurchaseQuoteLineTemplateTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(SaleOrderLineTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(SaleOrderLineTemplateTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            Alter.Table(SaleQuoteLineTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
            // Adding a new document type means adding its header, line and template tables to both
            // blocks, so that the four sizes stay aligned.
            Alter.Table(SaleQuoteLineTemplateTable).AlterColumn(DescriptionColumn).AsString(1000).Nullable();
        }

        /// <summary>
        /// Use this to update data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        /// <summary>
        /// Use this to set constraints (indexes, foreign keys) for new tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        /// <summary>
        /// Use this to drop old tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
