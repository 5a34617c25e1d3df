/*
 * Migration 240 rebuilds indexes on BusinessEventLine and BusinessEvent. It drops and recreates
 * TX_BusinessEventLine_Type keyed on Type. It then builds IX_BusinessEvent_Type_DateOccurred
 * twice. The first build is keyed on DateOccurred and Type, and its CardId handling depends on
 * IsSqlCe. The second drop removes that build, and the final create keys Type then DateOccurred
 * with a wider include list. Expressions run in the order declared, so the index left at the end
 * is the last definition.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Index;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0240
{
    [Migration(240)]
    public class V240Upgrade : VersionUpgrade
    {
        public const string IndexBusinessEventLineType = "TX_BusinessEventLine_Type";
        public const string BusinessEventLineTable = "BusinessEventLine";
        public const string ColumnType = "Type";
        public const string ColumnParentBusinessEventId = "ParentBusinessEventId";
        public const string ColumnItemId = "ItemId";
        public const string ColumnTaxTransactionId = "TaxTransactionId";
        public const string ColumnUnitAmount = "UnitAmount";
        public const string ColumnUnitCount = "UnitCount";
        public const string ColumnAmount = "Amount";
        public const string ColumnAmountForeign = "AmountForeign";

        public const string IndexBusinessEventDateOccurredType = "IX_BusinessEvent_Type_DateOccurred";
        public const string BusinessEventTable = "BusinessEvent";
        public const string ColumnDateOccurred = "DateOccurred";
        public const string ColumnCardId = "CardId";
        public const string ColumnSourcePurchaseOrderId = "SourcePurchaseOrderId";
        public const string ColumnDescription = "Description";
        public const string ColumnIsDeletable = "IsDeletable";
        public const string ColumnIsEditable = "IsEditable";
        public const string ColumnMemo = "Memo";
        public const string IndexBusinessEventTypeDateOccurred = "IX_BusinessEvent_Type_DateOccurred";
        public const string ColumnAllocatedAmount = "AllocatedAmount";
        public const string ColumnAppliedAmount = "AppliedAmount";
        public const string ColumnCachedAmount = "CachedAmount";
        public const string ColumnCachedTaxAmount = "CachedTaxAmount";
        public const string ColumnDeliveryIntention = "DeliveryIntention";
        public const string ColumnCachedTaxAmountForeign = "CachedTaxAmountForeign";
        public const string ColumnPromisedDate = "PromisedDate";
        public const string ColumnReferenceForCard = "ReferenceForCard";
        public const string ColumnForeignCurrencyCode = "ForeignCurrencyCode";
        public const string ColumnCachedAmountForeign = "CachedAmountForeign";
        public const string ColumnCachedDateClosed = "CachedDateClosed";
        public const string ColumnAppliedAmountForeign = "AppliedAmountForeign";
        public const string ColumnAllocatedAmountForeign = "AllocatedAmountForeign";
        public const string ColumnForeignCurrencyId = "ForeignCurrencyId";
        public const string ColumnCategoryId = "CategoryId";
        public const string ColumnReferralSourceId = "ReferralSourceId";
        public const string ColumnSalesPersonId = "SalesPersonId";
        public const string ColumnShippingMethodId = "ShippingMethodId";
        public const string ColumTermsId = "TermsId";
        public const string ColumnComment = "Comment";
        public const string ColumnSaleOrigin = "SaleOrigin";

        protected override void AddNewSchema()
        {
            // IfExists lets the drop pass whether or not the index already exists, so the create
            // below does not hit a name clash.
            Delete.Index(IndexBusinessEventLineType).IfExists().OnTable(BusinessEventLineTable);

            // Keyed on Type. The parent event, item, tax link, unit figures and amounts are
            // included, so line queries by type can be served from the index.
            Create.Index(IndexBusinessEventLineType).OnTable(BusinessEventLineTable)
                .OnColumn(ColumnType).Ascending()
                .Include(ColumnParentBusinessEventId)
                .Include(ColumnItemId)
                .Include(ColumnTaxTransactionId)
                .Include(ColumnUnitAmount)
                .Include(ColumnUnitCount)
                .Include(ColumnAmount)
                .Include(ColumnAmountForeign);

            // Same index name that migration 234 created. The drop clears that definition before
            // the first rebuild.
            Delete.Index(IndexBusinessEventTypeDateOccurred).IfExists().OnTable(BusinessEventTable);
            // Held in a variable of the column-options syntax type so the IsSqlCe branch can add
            // CardId before the shared includes are chained on.
            ICreateIndexMoreColumnOptionsSyntax businessEventIndex = Create.Index(IndexBusinessEventTypeDateOccurred).OnTable(BusinessEventTable)
            .OnColumn(ColumnDateOccurred).Ascending()
            .OnColumn(ColumnType).Ascending();
            // On SQL Server Compact, CardId becomes a third key column after DateOccurred and
            // Type. On other databases it is only an included column.
            if (IsSqlCe)
            {
                businessEventIndex.OnColumn(ColumnCardId).Ascending();
            }
            else
            {
                businessEventIndex.Include(ColumnCardId);
            }
            businessEventIndex
            .Include(ColumnSourcePurchaseOrderId)
            .Include(ColumnDescription)
            .Include(ColumnIsDeletable)
            .Include(ColumnIsEditable)
            .Include(ColumnMemo);
            // IfNotExists makes this create skip when the name is already present. After the drop
            // above, it is not present.
            businessEventIndex.WithOptions().IfNotExists();

            // Drops the index built just above, so this first definition does not remain after the
            // migration.
            Delete.Index(IndexBusinessEventTypeDateOccurred).IfExists().OnTable(BusinessEventTable);
            // Same keys and the same 17 included columns as the migration 234 definition. It adds
            // seven more: CategoryId, ReferralSourceId, SalesPersonId, ShippingMethodId, TermsId,
            // Comment and SaleOrigin.
            Create.Index(IndexBusinessEventTypeDateOccurred).OnTable(BusinessEventTable)
            .OnColumn(ColumnType).Ascending()
            .OnColumn(ColumnDateOccurred).Ascending()
            .Include(ColumnCardId)
            .Include(ColumnAllocatedAmount)
            .Include(ColumnAppliedAmount)
            .Include(ColumnCachedAmount)
            .Include(ColumnCachedTaxAmount)
            .Include(ColumnDeliveryIntention)
            .Include(ColumnCachedTaxAmountForeign)
            .Include(ColumnDescription)
            .Include(ColumnMemo)
            .Include(ColumnPromisedDate)
            .Include(ColumnReferenceForCard)
            .Include(ColumnForeignCurrencyCode)
            .Include(ColumnCachedAmountForeign)
            .Include(ColumnCachedDateClosed)
            .Include(ColumnAppliedAmountForeign)
            .Include(ColumnAllocatedAmountForeign)
            .Include(ColumnForeignCurrencyId)
            .Include(ColumnCategoryId)
            .Include(ColumnReferralSourceId)
            .Include(ColumnSalesPersonId)
            .Include(ColumnShippingMethodId)
            .Include(ColumTermsId)
            .Include(ColumnComment)
            .Include(ColumnSaleOrigin);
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
