/*
 * Creates the BusinessEventLifeTimeEvent table, whose rows hold a type, a content text and a time,
 * each keyed by a BusinessEventId. The table and its three single-column indexes are built in the
 * schema step. The foreign key to BusinessEvent is added separately in the constraints step. The
 * data and cleanup steps do nothing.
 */
using System;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using VALNEVIK.Huxley.DataUpgrader.Upgrades.v0200;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0202
{
    [Migration(202)]
    public class V202Upgrade : VersionUpgrade
    {
        public const string BusinessEventLifeTimeEventTable = "BusinessEventLifeTimeEvent";
        public const string BusinessEventTable = "BusinessEvent";
        public const string BusinessEventIdColumn = "BusinessEventId";
        public const string ContentColumn = "Content";
        public const string OccurredAtColumn = "OccurredAt";
        public const string TypeColumn = "Type";

        public const string IndexBusinessEventId = "IX_BusinessEventLifeTimeEvent_BusinessEventId";
        public const string IndexOccurredAt = "IX_BusinessEventLifeTimeEvent_OccurredAt";
        public const string IndexType = "IX_BusinessEventLifeTimeEvent_Type";

        #region Schema
        protected override void AddNewSchema()
        {
            // Every added column is NOT NULL with no default, which is allowed here because the
            // table is new and has no rows yet.
            Create.Table(BusinessEventLifeTimeEventTable)
                .WithCommonColumns()
                .WithColumn(BusinessEventIdColumn).AsInt32().NotNullable()
                .WithColumn(ContentColumn).AsString(Default_Memo_Size).NotNullable()
                .WithColumn(TypeColumn).AsString(50).NotNullable()
                .WithColumn(OccurredAtColumn).AsDateTime().NotNullable();

            // There is one ascending index for each lookup column: the owning event, the time and
            // the type. V207Upgrade later drops these three indexes by these same names.
            Create.Index(IndexBusinessEventId).OnTable(BusinessEventLifeTimeEventTable).OnColumn(BusinessEventIdColumn).Ascending();
            Create.Index(IndexOccurredAt).OnTable(BusinessEventLifeTimeEventTable).OnColumn(OccurredAtColumn).Ascending();
            Create.Index(IndexType).OnTable(BusinessEventLifeTimeEventTable).OnColumn(TypeColumn).Ascending();
        }

        #endregion

        #region AlterData
        protected override void AlterData()
        {
            
        }
        #endregion

        #region Constraints
        protected override void ApplyConstraints()
        {
            // Each lifetime row must point to an existing BusinessEvent record through its
            // RecordId_Column key. No delete rule is set, so an event cannot be deleted while
            // lifetime rows still reference it.
            Create.ForeignKey("FK_BusinessEventLifeTimeEvent_BusinessEvent")
                .FromTable(BusinessEventLifeTimeEventTable).ForeignColumn(BusinessEventIdColumn)
                .ToTable(BusinessEventTable).PrimaryColumn(RecordId_Column);
        }
        #endregion

        #region Cleanup
        protected override void DropObsoleteSchema()
        {
        }
        #endregion
    }
}
