/*
 * Upgrade 166 sets NULL foreign allocated and applied amounts to 0 on business events of types 6
 * and 7. On SQL CE it also recreates two foreign keys with no delete or update rule; other engines
 * get only the data change.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0166
{
    using FluentMigrator;
    using System.Data;

    [Migration(166)]
    public class V166Upgrade : VersionUpgrade
    {
        public const string TableBusinessEvent = "BusinessEvent";
        public const string TableBusinessEventLine = "BusinessEventLine";
        public const string TableJournalLine = "JournalLine";
        public const string TableAccount = "Account";

        public const string ColumnParentBusinessEventId = "ParentBusinessEventId";
        public const string ColumnAccountRecordId = "AccountRecordId";
        public const string ColumnRecordId = "RecordId";
        public const string ColumnAllocatedAmountForeign = "AllocatedAmountForeign";
        public const string ColumnAppliedAmountForeign = "AppliedAmountForeign";
        public const string ColumnType = "Type";

        public const string ForeignKeyBusinessEventLineToBusinessEvent = "FK_BusinessEventLine_BusinessEvent";
        public const string ForeignKeyJournalLineToAccount = "FK_JournalLine_Account";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            const string sqlCommand = @"UPDATE [BusinessEvent] SET 
                  [AllocatedAmountForeign] = CASE WHEN [AllocatedAmountForeign] IS NULL THEN 0 ELSE [AllocatedAmountForeign] END, 
                  [AppliedAmountForeign] = CASE WHEN [AppliedAmountForeign] IS NULL THEN 0 ELSE [AppliedAmountForeign] END 
                  WHERE ([AllocatedAmountForeign] is NULL OR [AppliedAmountForeign] is NULL) AND [Type] in (6,7)";

            // Rows of other types, and rows where both amounts are already set, are untouched;
            // when only one amount is null, the CASE keeps the other one as it is.
            Execute.Sql(sqlCommand);
        }

        protected override void ApplyConstraints()
        {
            // Engines other than SQL CE keep their existing keys unchanged.
            if (this.IsSqlCe)
            {
                // Each key is dropped and created again under the same name, so the drop has to
                // come first to free the name.
                Delete.ForeignKey(ForeignKeyBusinessEventLineToBusinessEvent).OnTable(TableBusinessEventLine);
                Create
                    .ForeignKey(ForeignKeyBusinessEventLineToBusinessEvent)
                    .FromTable(TableBusinessEventLine).ForeignColumn(ColumnParentBusinessEventId)
                    .ToTable(TableBusinessEvent).PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);

                Delete.ForeignKey(ForeignKeyJournalLineToAccount).OnTable(TableJournalLine);
                Create
                    .ForeignKey(ForeignKeyJournalLineToAccount)
                    .FromTable(TableJournalLine).ForeignColumn(ColumnAccountRecordId)
                    .ToTable(TableAccount).PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);
            }
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
