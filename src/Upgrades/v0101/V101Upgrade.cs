/*
 * Declares migration 101, which only extends the schema. It adds a nullable, indexed MydotIdentity
 * column to User, gives eight tables a UID column through the base class helper, and adds lookup
 * indexes on CustomList.ListIndex and Card.CardType. The data, constraint and drop steps are
 * empty.
 */
using FluentMigrator;
using JetBrains.Annotations;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0101
{
    [Migration(0101)]
    [UsedImplicitly]
    public class V101Upgrade : VersionUpgrade
    {
        private const string DbTablePayrollCategory = "PayrollCategory";
        private const string DbTablePurchaseOrder = "PurchaseOrder";
        private const string DbTablePurchaseQuote = "PurchaseQuote";
        private const string DbTableSaleOrder = "SaleOrder";
        private const string DbTableSaleQuote = "SaleQuote";
        private const string DbTableUser = "User";
        private const string DbTableLocation = "Location";
        private const string DbTableActivity = "Activity";

        protected override void AddNewSchema()
        {
            // User is altered twice in this step, first by ModifyUserTable and then by
            // AddUidColumnToTable.
            ModifyUserTable();
            AddUidColumnToTable(DbTablePayrollCategory);
            AddUidColumnToTable(DbTablePurchaseOrder);
            AddUidColumnToTable(DbTablePurchaseQuote);
            AddUidColumnToTable(DbTableSaleOrder);
            AddUidColumnToTable(DbTableSaleQuote);
            AddUidColumnToTable(DbTableUser);
            AddUidColumnToTable(DbTableLocation);
            AddUidColumnToTable(DbTableActivity);
            AddIndexToCustomList();
            AddIndexToCard();
        }

        protected override void AlterData()
        {
        }

        private void AddIndexToCustomList()
        {
            // Ascending non-clustered index. It is not unique, so several lists may share a
            // ListIndex value.
            Create.Index($"IX_CustomList_ListIndex")
                .OnTable("CustomList")
                .OnColumn("ListIndex").Ascending()
                .WithOptions().NonClustered();
        }

        private void AddIndexToCard()
        {
            Create.Index($"IX_Card_CardType")
                .OnTable("Card")
                .OnColumn("CardType").Ascending()
                .WithOptions().NonClustered();
        }

        private void ModifyUserTable()
        {
            // The column is nullable, so existing users need no identity value when it is added.
            Alter.Table(DbTableUser)
                .AddColumn("MydotIdentity").AsString(Default_String_Size).Nullable();
            // Plain non-clustered index that is not unique, so the same MydotIdentity can appear
            // on more than one user.
            Create.Index($"IX_{DbTableUser}_MydotIdentity")
                .OnTable(DbTableUser)
                .OnColumn("MydotIdentity").Ascending()
                .WithOptions().NonClustered();
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {

        }
    }
}
