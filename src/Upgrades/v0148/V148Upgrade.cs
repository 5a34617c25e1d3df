/*
 * Replaces the PayEvent table with a PayrunEvent table and an EmployeePayEvent link table, and
 * recodes one group of PayrollCategory rows. AddNewSchema creates both tables and their indexes.
 * AlterData registers a data update that runs against a migration processor. ApplyConstraints adds
 * foreign keys from the link table to BusinessEvent and PayrunEvent. DropObsoleteSchema removes
 * PayEvent.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using FluentMigrator.Expressions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0148
{
    [Migration(148)]
    public class V148Upgrade : VersionUpgrade
    {
        public const string TablePayrollCategory = "PayrollCategory";
        public const string TablePayEvent = "PayEvent";
        public const string TablePayrunEvent = "PayrunEvent";
        public const string TableEmployeePayEvent = "EmployeePayEvent";
        public const string TableBusinessEvent = "BusinessEvent";
        public const string ColumnStpCategory = "StpCategory";
        public const string ColumnType = "Type";
        public const string ColumnEmployeePaymentEventId = "EmployeePaymentEventId";
        public const string ColumnPayrunEventId = "PayrunEventId";
        public const string ColumnPayrunId = "PayrunId";
        public const string ColumnEventType = "EventType";
        public const string ColumnProcessDate = "ProcessDate";
        public const string ColumnProcessUser = "ProcessUser";
        public const string ColumnCreationDate = "CreationDate";
        public const string IX_EmployeePayEvent_EmployeePaymentEventId = "IX_EmployeePayEvent_EmployeePaymentEventId";
        public const string IX_EmployeePayEvent_PayrunEventId = "IX_EmployeePayEvent_PayrunEventId";
        public const string IX_EmployeePayEvent_ChangeCtr = "IX_EmployeePayEvent_ChangeCtr";
        public const string IX_PayrunEvent_PayrunId = "IX_PayrunEvent_PayrunId";
        public const string IX_PayrunEvent_ChangeCtr = "IX_PayrunEvent_ChangeCtr";
        public const string FK_EmployeePayEvent_PayrunEvent = "FK_EmployeePayEvent_PayrunEvent";
        public const string FK_EmployeePayEvent_BusinessEvent = "FK_EmployeePayEvent_BusinessEvent";

        protected override void AddNewSchema()
        {
            // PayrunId holds the pay run's Guid, and CreationDate is filled from the database
            // clock when an insert omits it. ProcessDate has no default, so it stays null unless
            // written.
            Create.Table(TablePayrunEvent)
                .WithCommonColumns()
                .WithColumn(ColumnPayrunId).AsGuid().NotNullable()
                .WithColumn(ColumnCreationDate).AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime)
                .WithColumn(ColumnProcessUser).AsString().Nullable().WithDefaultValue("")
                .WithColumn(ColumnProcessDate).AsDateTime().Nullable()
                .WithColumn(ColumnEventType).AsString().Nullable().WithDefaultValue("");

            Create.Index(IX_PayrunEvent_PayrunId).OnTable(TablePayrunEvent).OnColumn(ColumnPayrunId).Ascending();
            // The ChangeCtr index is descending, so scans meet the highest counters first.
            Create.Index(IX_PayrunEvent_ChangeCtr).OnTable(TablePayrunEvent).OnColumn(ChangeCtr_Column).Descending();

            // Each EmployeePayEvent row pairs an integer EmployeePaymentEventId with an integer
            // PayrunEventId. Both are NOT NULL, and ApplyConstraints ties them to record ids in
            // BusinessEvent and PayrunEvent.
            Create.Table(TableEmployeePayEvent)
                .WithCommonColumns()
                .WithColumn(ColumnEmployeePaymentEventId).AsInt32().NotNullable()
                .WithColumn(ColumnPayrunEventId).AsInt32().NotNullable();

            Create.Index(IX_EmployeePayEvent_EmployeePaymentEventId).OnTable(TableEmployeePayEvent).OnColumn(ColumnEmployeePaymentEventId).Ascending();
            Create.Index(IX_EmployeePayEvent_PayrunEventId).OnTable(TableEmployeePayEvent).OnColumn(ColumnPayrunEventId).Ascending();
            Create.Index(IX_EmployeePayEvent_ChangeCtr).OnTable(TableEmployeePayEvent).OnColumn(ChangeCtr_Column).Descending();
        }

        protected override void AlterData()
        {
            Task.Add(UpdatePayrollCategoryStpCategoryColumn);
        }
        
        /// <summary>
        /// Sets StpCategory to 2 on PayrollCategory rows whose StpCategory is 0 and whose Type is
        /// 7, with the two Where pairs joined by AND. In V151Upgrade the same numbers mean Tax for
        /// Type and PaygWithholding for StpCategory. So a Tax row still at 0 becomes 2, while a Tax
        /// row holding any other value is left alone.
        /// </summary>
        private static void UpdatePayrollCategoryStpCategoryColumn(IMigrationProcessor processor)
        {
            var set = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(ColumnStpCategory, 2)
            };

            var where = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(ColumnStpCategory, 0),
                new KeyValuePair<string, object>(ColumnType, 7)
            };

            var expr = new UpdateDataExpression()
            {
                TableName = TablePayrollCategory,
                Set = set,
                Where = where
            };

            processor.Process(expr);
        }

        protected override void ApplyConstraints()
        {
            // EmployeePaymentEventId references BusinessEvent's record id column rather than a
            // table created here. Once this key exists, a link row whose id is missing from
            // BusinessEvent is rejected.
            Create.ForeignKey(FK_EmployeePayEvent_BusinessEvent).FromTable(TableEmployeePayEvent).ForeignColumn(ColumnEmployeePaymentEventId).ToTable(TableBusinessEvent).PrimaryColumn(RecordId_Column);
            Create.ForeignKey(FK_EmployeePayEvent_PayrunEvent).FromTable(TableEmployeePayEvent).ForeignColumn(ColumnPayrunEventId).ToTable(TablePayrunEvent).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
            // The existence check lets this step succeed where PayEvent was never created or is
            // already gone.
            if (Schema.Table(TablePayEvent).Exists())
            {
                Delete.Table(TablePayEvent);
            }
        }
    }
}
