/*
 * Adds a nullable integer LinkedRefundId column to BusinessEvent. In the constraints phase it adds
 * a foreign key from that column to RecordId_Column of the same table, so one business event can
 * point to another. A null value means there is no link.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0277
{
    [Migration(277)]
    public class V277Upgrade : VersionUpgrade
    {
        public const string BusinessEventTable = "BusinessEvent";
        public const string LinkedRefundIdColumn = "LinkedRefundId";
        private const string BusinessEventRefundForeignKey = "FK_BusinessEvent_Refund";

        protected override void AddNewSchema()
        {
            Alter.Table(BusinessEventTable)
                .AddColumn(LinkedRefundIdColumn).AsInt32().Nullable();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            // The key is created after the column added in AddNewSchema, and any non-null
            // LinkedRefundId must match an existing business event.
            Create.ForeignKey(BusinessEventRefundForeignKey)
                .FromTable(BusinessEventTable).ForeignColumn(LinkedRefundIdColumn)
                .ToTable(BusinessEventTable).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
