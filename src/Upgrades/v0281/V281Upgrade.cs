/*
 * Adds a nullable ConnectedBusinessEventId column to BusinessEvent with an ascending index, and a
 * foreign key from it to RecordID in the same table, so one business event can reference another.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0281
{
    [Migration(281)]
    public class V281Upgrade : VersionUpgrade
    {
        public const string BusinessEventTableName = "BusinessEvent";
        public const string ConnectedBusinessEventColumnName = "ConnectedBusinessEventId";
        public const string FKName = "FK_ConnectedBusinessEvent_BusinessEvent";
        public const string RecordIdColumnName = "RecordID";

        protected override void AddNewSchema()
        {
            Alter.Table(BusinessEventTableName)
                .AddColumn(ConnectedBusinessEventColumnName).AsInt32().Nullable();

            // Indexing the new column supports lookups of all events connected to a given one.
            AddIndex(BusinessEventTableName, ConnectedBusinessEventColumnName)
                .Ascending();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            // Any non-null ConnectedBusinessEventId must equal an existing RecordID in
            // BusinessEvent, while null rows are unconstrained.
            Create.ForeignKey(FKName)
                .FromTable(BusinessEventTableName).ForeignColumn(ConnectedBusinessEventColumnName)
                .ToTable(BusinessEventTableName).PrimaryColumn(RecordIdColumnName);
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
