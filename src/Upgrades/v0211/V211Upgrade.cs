/*
 * Migration 211 creates the EInvoiceEvent table with its two indexes, adds a soft-delete flag to
 * User, links EInvoiceEvent to BusinessEvent by a foreign key, and removes the NZBN column from
 * CompanyInfo. Each change sits in one of the four overridden steps of VersionUpgrade, and
 * AlterData is left empty.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0211
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number and records the number
    /// once the migration has run.
    /// </summary>
    [Migration(211)]
    public class V211Upgrade : VersionUpgrade
    {
        public const string TableEInvoiceEvent = "EInvoiceEvent";
        public const string TableBusinessEvent = "BusinessEvent";
        public const string ColumnDateOccurred = "DateOccurred";
        public const string ColumnAPPDevKey = "APPDevKey";
        public const string ColumnStatusCode = "StatusCode";
        public const string ColumnResponseCode = "ResponseCode";
        public const string ColumnResponseReason = "ResponseReason";
        public const string ColumnBusinessEventId = "BusinessEventId";
        public const string IndexBusinessEventID = "IX_EInvoiceEvent_BusinessEventID";
        public const string IndexAPPDevKeyBusinessEventId = "IX_EInvoiceEvent_APPDevKey_BusinessEventID";
        public const string FK_EInvoiceEvent_BusinessEvent = "FK_EInvoiceEvent_BusinessEvent";

        public const string TableUser = "User";
        public const string ColumnIsSoftDeleted = "IsSoftDeleted";

        public const string TableCompanyInfo = "CompanyInfo";
        public const string ColumnNZBN = "NZBN";

        /// <summary>
        /// Add new schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // BusinessEventId and DateOccurred are required on every row. ResponseCode and
            // ResponseReason may be null, and ResponseReason holds up to 2000 characters while the
            // other strings use the shared default size.
            Create.Table(TableEInvoiceEvent)
                  .WithCommonColumns()
                  .WithColumn(ColumnBusinessEventId).AsInt32().NotNullable()
                  .WithColumn(ColumnDateOccurred).AsDateTime().NotNullable()
                  .WithColumn(ColumnAPPDevKey).AsString(Default_String_Size).NotNullable()
                  .WithColumn(ColumnStatusCode).AsString(Default_String_Size).NotNullable()
                  .WithColumn(ColumnResponseCode).AsString(Default_String_Size).Nullable()
                  .WithColumn(ColumnResponseReason).AsString(2000).Nullable()
                  ;

            Create.Index(IndexBusinessEventID).OnTable(TableEInvoiceEvent).OnColumn(ColumnBusinessEventId).Ascending();
            // The composite index leads with APPDevKey, so it serves lookups that filter on a key
            // alone or on a key plus a business event.
            Create.Index(IndexAPPDevKeyBusinessEventId).OnTable(TableEInvoiceEvent).OnColumn(ColumnAPPDevKey).Ascending().OnColumn(ColumnBusinessEventId).Ascending().WithOptions();

            // The default of false fills the existing User rows, which lets a non-null column be
            // added to a table that already holds data.
            Alter.Table(TableUser)
                 .AddColumn(ColumnIsSoftDeleted).AsBoolean().WithDefaultValue(false).NotNullable();
        }

        /// <summary>
        /// Alter Data
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData() { }

        /// <summary>
        /// Apply constraints
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
            // Once this key exists, every EInvoiceEvent.BusinessEventId must match a BusinessEvent
            // record id, and the database rejects inserts that use an unknown id.
            Create.ForeignKey(FK_EInvoiceEvent_BusinessEvent)
                .FromTable(TableEInvoiceEvent).ForeignColumn(ColumnBusinessEventId)
                .ToTable(TableBusinessEvent).PrimaryColumn(RecordId_Column);
        }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema() 
        {
            // Removes the column together with every value stored in it.
            Delete.Column(ColumnNZBN).FromTable(TableCompanyInfo);
        }
    }
}
