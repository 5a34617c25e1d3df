/*
 * Upgrade 167 rebuilds the ItemId index on InventoryPool so that it also covers Quantity and
 * ChangeCtr. On SQL CE, the foreign key to Item is dropped in AddNewSchema before the index work
 * and recreated in ApplyConstraints.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0167
{
    using FluentMigrator;
    using System.Data;

    [Migration(167)]
    public class V167Upgrade : VersionUpgrade
    {
        public const string TableInventoryPool = "InventoryPool";
        public const string TableItem = "Item";
        public const string ColumnItemId = "ItemId";
        public const string ColumnQuantity = "Quantity";
        public const string ColumnChangeCtr = "ChangeCtr";
        public const string ColumnRecordId = "RecordId";

        public const string ForeignKeyInventoryPoolToItem = "FK_InventoryPool_Item";
        public const string IndexInventoryPoolItem = "IX_InventoryPool_ItemId";

        protected override void AddNewSchema()
        {
            if (this.IsSqlCe)
            {
                Delete.ForeignKey(ForeignKeyInventoryPoolToItem).OnTable(TableInventoryPool);
            }

            // The old index is dropped only if present, and the create below carries no existence
            // check of its own.
            Delete.Index(IndexInventoryPoolItem).IfExists().OnTable(TableInventoryPool);

            var createIndexSyntax = Create.Index(IndexInventoryPoolItem).OnTable(TableInventoryPool)
                .OnColumn(ColumnItemId).Ascending();

            // SQL CE takes both columns as extra key columns, while other engines add them as
            // included columns.
            if (this.IsSqlCe)
            {
                // Cannot include in Sqlce
                createIndexSyntax.OnColumn(ColumnQuantity).Ascending().OnColumn(ColumnChangeCtr).Ascending();
            }
            else
            {
                createIndexSyntax.Include(ColumnQuantity).Include(ColumnChangeCtr);
            }
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            // Restores the key that AddNewSchema dropped, with no rule on delete or update.
            if (this.IsSqlCe)
            {
                Create
                    .ForeignKey(ForeignKeyInventoryPoolToItem)
                    .FromTable(TableInventoryPool).ForeignColumn(ColumnItemId)
                    .ToTable(TableItem).PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);
            }
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
