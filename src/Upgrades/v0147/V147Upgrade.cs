/*
 * Migration 147 adds a non-nullable StpCategory integer to PayrollCategory and creates a PayEvent
 * table. Each PayEvent row holds a pay run GUID, a business event id, a card id, an optional user
 * name and an optional sent time. AddNewSchema creates the column, table and indexes.
 * ApplyConstraints then links PayEvent to BusinessEvent and Card through foreign keys.
 */
using System;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0147
{
    [FluentMigrator.Migration(147)]
    public class V147Upgrade : VersionUpgrade
    {
        public const string TablePayrollCategory = "PayrollCategory";
        public const string TablePayEvent = "PayEvent";
        public const string TableCard = "Card";
        public const string TableBusinessEvent = "BusinessEvent";

        public const string ColumnStpCategory = "StpCategory";
        public const string ColumnBusinessEventId = "BusinessEventId";
        public const string ColumnPayRunGuid = "PayRunGuid";
        public const string ColumnCardId = "CardId";
        public const string ColumnUserName = "UserName";
        public const string ColumnSent = "Sent";

        public const string IX_PayEvent_PayRunGuid = "IX_PayEvent_PayRunGuid";
        public const string IX_PayEvent_CardId = "IX_PayEvent_CardId";
        public const string IX_PayEvent_ChangeCtr = "IX_PayEvent_ChangeCtr";
        public const string FK_BusinessEvent_PayEvent = "FK_BusinessEvent_PayEvent";
        public const string FK_PayEvent_Card = "FK_PayEvent_Card";

        protected override void AddNewSchema()
        {
            // The default of 0 lets the non-nullable column be added to a table that already has
            // rows, because each existing row receives 0.
            Alter.Table(TablePayrollCategory)
                .AddColumn(ColumnStpCategory).AsInt32().NotNullable().WithDefaultValue(0);

            Create.Table(TablePayEvent)
                .WithCommonColumns()
                .WithColumn(ColumnPayRunGuid).AsGuid().NotNullable()
                .WithColumn(ColumnBusinessEventId).AsInt32().NotNullable()
                .WithColumn(ColumnCardId).AsInt32().NotNullable()
                .WithColumn(ColumnUserName).AsString().Nullable().WithDefaultValue("")
                .WithColumn(ColumnSent).AsDateTime().Nullable();

            // The PayRunGuid index is not unique, so many pay events can share one pay run GUID.
            Create.Index(IX_PayEvent_PayRunGuid).OnTable(TablePayEvent).OnColumn(ColumnPayRunGuid).Ascending();
            Create.Index(IX_PayEvent_CardId).OnTable(TablePayEvent).OnColumn(ColumnCardId).Ascending();
            Create.Index(IX_PayEvent_ChangeCtr).OnTable(TablePayEvent).OnColumn(ChangeCtr_Column).Descending();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            // Despite the constant's name, this key runs from PayEvent.BusinessEventId to the
            // BusinessEvent record, so every pay event must point at an existing business event.
            Create.ForeignKey(FK_BusinessEvent_PayEvent)
                .FromTable(TablePayEvent).ForeignColumn(ColumnBusinessEventId)
                .ToTable(TableBusinessEvent).PrimaryColumn(RecordId_Column);

            // CardId is non-nullable, so each pay event must reference an existing Card record.
            Create.ForeignKey(FK_PayEvent_Card)
                .FromTable(TablePayEvent).ForeignColumn(ColumnCardId)
                .ToTable(TableCard).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
