/*
 * Migration 95 creates an ascending non-clustered index named IX_Address on the AddressRecordId
 * column of CardAddress; nothing else changes.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0095
{
    using FluentMigrator;

    [Migration(95)]
    public class V95Upgrade : VersionUpgrade
    {
        private const string IndexName = "IX_Address";
        private const string TableName = "CardAddress";
        private const string DbColumnId = "AddressRecordId";

        protected override void AddNewSchema()
        {
            // NonClustered is set through WithOptions, so this index is added alongside any
            // clustered index the table already has rather than replacing it.
            this.Create.Index(IndexName)
                      .OnTable(TableName)
                      .OnColumn(DbColumnId)
                      .Ascending()
                      .WithOptions()
                      .NonClustered();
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
