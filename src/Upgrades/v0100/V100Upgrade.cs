/*
 * Declares migration 100, which adds superannuation settings and portal tracking. The schema step
 * adds a flag to CompanySettings and two product columns to SuperannuationFund, then creates an
 * event table and a line table. The constraints step links the event table to BusinessEvent, the
 * line table to BusinessEventLine, and each line to its event row. The data and drop steps are
 * empty.
 */
using FluentMigrator;
using FluentMigrator.Runner;
using JetBrains.Annotations;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0100
{
    [Migration(0100)]
    [UsedImplicitly]
    public class V100Upgrade : VersionUpgrade
    {
        
        /// <summary>
        /// Primary key column name that all three foreign keys point at on their target tables.
        /// </summary>
        private const string RecordId = "RecordID";
        private const string CompanySettingsTable = "CompanySettings";
        private const string RegisteredForSuperColumn = "RegisteredForSuper";
        private const string SuperannuationFundTable = "SuperannuationFund";
        private const string SuperProductName = "SuperProductName";
        private const string SuperProductId = "SuperProductId";
        private const string SuperPortalEventInfoTable = "SuperPortalEventInfo";
        private const string SuperBatchId = "SuperBatchId";
        private const string BusinessEventId = "BusinessEventId";
        private const string Status = "Status";
        private const string SuperPortalEventLineInfoTable = "SuperPortalEventLineInfo";
        private const string SuperBatchLineId = "SuperBatchLineId";
        private const string BusinessEventLineId = "BusinessEventLineId";
        private const string SuperPortalEventInfoId = "SuperPortalEventInfoId";

        protected override void AddNewSchema()
        {

            // The column is non-nullable with a false default, so rows already in CompanySettings
            // receive false when it is added.
            Alter.Table(CompanySettingsTable)
                .AddColumn(RegisteredForSuperColumn).AsBoolean().NotNullable().WithDefaultValue(false);

            // Both columns are nullable, so existing funds are left with no product set.
            Alter.Table(SuperannuationFundTable)
                .AddColumn(SuperProductName).AsString(Default_String_Size).Nullable()
                .AddColumn(SuperProductId).AsString(Default_String_Size).Nullable();
            Create.Table(SuperPortalEventInfoTable).WithCommonColumns()
                .WithColumn(SuperBatchId).AsString(Default_Memo_Size).Nullable()
                .WithColumn(BusinessEventId).AsInt32().NotNullable()
                .WithColumn(Status).AsString(Default_Memo_Size).Nullable();
            // Each line row must carry both a BusinessEventLineId and the SuperPortalEventInfoId
            // of its parent event row, and ApplyConstraints enforces both with foreign keys.
            Create.Table(SuperPortalEventLineInfoTable).WithCommonColumns()
                .WithColumn(SuperBatchLineId).AsString(Default_Memo_Size).Nullable()
                .WithColumn(BusinessEventLineId).AsInt32().NotNullable()
                .WithColumn(SuperPortalEventInfoId).AsInt32().NotNullable()
                .WithColumn(Status).AsString(Default_Memo_Size).Nullable();
   
        }

        protected override void AlterData()
        {
        }
        
        protected override void ApplyConstraints()
        {
           Create.ForeignKey($"FK_{SuperPortalEventInfoTable}_BusinessEvent")
                 .FromTable(SuperPortalEventInfoTable).ForeignColumn(BusinessEventId)
                 .ToTable("BusinessEvent").PrimaryColumn(RecordId);
           Create.ForeignKey($"FK_{SuperPortalEventLineInfoTable}_BusinessEventLine")
                 .FromTable(SuperPortalEventLineInfoTable).ForeignColumn(BusinessEventLineId)
                 .ToTable("BusinessEventLine").PrimaryColumn(RecordId);
            // The parent table must expose a RecordID column, because this key targets it. A line
            // whose SuperPortalEventInfoId matches no event row is rejected.
            Create.ForeignKey($"FK_{SuperPortalEventLineInfoTable}_{SuperPortalEventInfoTable}")
               .FromTable(SuperPortalEventLineInfoTable).ForeignColumn(SuperPortalEventInfoId)
               .ToTable(SuperPortalEventInfoTable).PrimaryColumn(RecordId);
        }  
        protected override void DropObsoleteSchema()
        {
    
        }
    }
}
