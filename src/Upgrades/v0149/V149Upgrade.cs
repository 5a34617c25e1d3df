/*
 * Rebuilds EmployeePayEvent so that each row links an employee payment event straight to a pay run
 * Guid instead of a PayrunEvent row, then drops PayrunEvent. AddNewSchema drops and recreates the
 * table with its indexes. ApplyConstraints restores only the BusinessEvent key, and
 * DropObsoleteSchema removes PayrunEvent.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0149
{
    [Migration(149)]
    public class V149Upgrade : VersionUpgrade
    {
        public const string UQ_EmployeePayEvent_EmployeePaymentEventIdPayrunId = "UQ_EmployeePayEvent_EmployeePaymentEventIdPayrunId";
        public const string IX_EmployeePayEvent_PayrunId = "IX_EmployeePayEvent_PayrunId";
        public const string IX_EmployeePayEvent_CreationDate = "IX_EmployeePayEvent_CreationDate";
        public const string IX_EmployeePayEvent_ProcessDate = "IX_EmployeePayEvent_ProcessDate";

        protected override void AddNewSchema()
        {
            // Deleting the table discards all its rows, along with the keys V148Upgrade added from
            // it. That includes the key onto PayrunEvent, which would otherwise block dropping
            // PayrunEvent.
            Delete.Table("EmployeePayEvent");

            // The new table carries the former PayrunEvent columns itself: PayrunId, CreationDate
            // with a database-clock default, and optional ProcessUser, ProcessDate and EventType.
            Create.Table("EmployeePayEvent")
                .WithCommonColumns()
                .WithColumn("EmployeePaymentEventId").AsInt32().NotNullable()
                .WithColumn("PayrunId").AsGuid().NotNullable()
                .WithColumn("CreationDate").AsDateTime().NotNullable().WithDefaultValue(SystemMethods.CurrentDateTime)
                .WithColumn("ProcessUser").AsString().Nullable().WithDefaultValue("")
                .WithColumn("ProcessDate").AsDateTime().Nullable()
                .WithColumn("EventType").AsString().Nullable().WithDefaultValue("");

            Create.Index("IX_EmployeePayEvent_EmployeePaymentEventId").OnTable("EmployeePayEvent").OnColumn("EmployeePaymentEventId").Ascending();
            Create.Index("IX_EmployeePayEvent_ChangeCtr").OnTable("EmployeePayEvent").OnColumn(ChangeCtr_Column).Descending();

            // Composite index over payment event and pay run; V150Upgrade removes it again by this
            // exact name.
            Create.Index(UQ_EmployeePayEvent_EmployeePaymentEventIdPayrunId).OnTable("EmployeePayEvent")
                .OnColumn("EmployeePaymentEventId").Ascending()
                .OnColumn("PayrunId").Ascending();

            Create.Index(IX_EmployeePayEvent_PayrunId).OnTable("EmployeePayEvent").OnColumn("PayrunId").Ascending();
            Create.Index(IX_EmployeePayEvent_CreationDate).OnTable("EmployeePayEvent").OnColumn("CreationDate").Descending();
            Create.Index(IX_EmployeePayEvent_ProcessDate).OnTable("EmployeePayEvent").OnColumn("ProcessDate").Descending();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
             Create.ForeignKey("FK_EmployeePayEvent_BusinessEvent").FromTable("EmployeePayEvent")
                .ForeignColumn("EmployeePaymentEventId")
                .ToTable("BusinessEvent").PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
            if (Schema.Table("PayrunEvent").Exists())
            {
                Delete.Table("PayrunEvent");
            }
        }
    }
}
