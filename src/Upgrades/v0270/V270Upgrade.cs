/*
 * Creates the EventLog table from the columns added by WithCommonColumns plus event date, entity
 * type and id, event type, description, optional metadata and optional linked entity. It also adds
 * two indexes. The composite index leads with EntityType, so it serves lookups by entity type
 * alone or by type and id together. The second index covers lookups by EventType. No data is moved
 * and no constraints are added.
 */
using System;
using System.Linq;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0270
{
    [Migration(270)]
    public class V270Upgrade : VersionUpgrade
    {
        #region Constants

        public const string EventLogTable = "EventLog";
        public const string EventDateColumnName = "EventDate";
        public const string EntityTypeColumnName = "EntityType";
        public const int EntityTypeColumnSize = 255;
        public const string EntityIdColumnName = "EntityId";
        public const int EntityIdColumnSize = 255;
        public const string EventTypeColumnName = "EventType";
        public const int EventTypeColumnSize = 255;
        public const string EventDescriptionColumnName = "EventDescription";
        /// <summary>
        /// Description and metadata allow up to 2000 characters, while the other text columns allow
        /// 255.
        /// </summary>
        public const int EventDescriptionColumnSize = 2000;
        public const string EventMetadataColumnName = "EventMetadata";
        public const int EventMetadataColumnSize = 2000;
        public const string LinkedEntityColumnName = "LinkedEntity";
        public const int LinkedEntityColumnSize = 255;
        public const string IndexEntityTypeEntityId = "IX_EventLog_EntityType_EntityId";
        public const string IndexEventType = "IX_EventLog_EventType";

        #endregion

        protected override void AddNewSchema()
        {
            // Only EventMetadata and LinkedEntity may be null, so every insert must supply the
            // other five new columns.
            Create.Table(EventLogTable)
                .WithCommonColumns()
                .WithColumn(EventDateColumnName).AsDateTime().NotNullable()
                .WithColumn(EntityTypeColumnName).AsString(EntityTypeColumnSize).NotNullable()
                .WithColumn(EntityIdColumnName).AsString(EntityIdColumnSize).NotNullable()
                .WithColumn(EventTypeColumnName).AsString(EventTypeColumnSize).NotNullable()
                .WithColumn(EventDescriptionColumnName).AsString(EventDescriptionColumnSize).NotNullable()
                .WithColumn(EventMetadataColumnName).AsString(EventMetadataColumnSize).Nullable()
                .WithColumn(LinkedEntityColumnName).AsString(LinkedEntityColumnSize).Nullable();

            // Column order matters in this index: EntityType comes first, so a filter on EntityId
            // alone cannot seek on it.
            Create.Index(IndexEntityTypeEntityId)
                .OnTable(EventLogTable).OnColumn(EntityTypeColumnName).Ascending().OnColumn(EntityIdColumnName)
                .Ascending();

            Create.Index(IndexEventType)
                .OnTable(EventLogTable).OnColumn(EventTypeColumnName).Ascending();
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
