/*
 * Creates the InvoicePaymentSchedule table, which holds numbered installments that each point at a
 * BusinessEvent row, together with its indexes, and then links it to BusinessEvent with a foreign
 * key. The table and indexes are built in AddNewSchema, while the foreign key is added in the
 * separate ApplyConstraints step. AlterData and DropObsoleteSchema do nothing in this version.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0306
{
    [Migration(306)]
    public class V306Upgrade : VersionUpgrade
	{
        public const string InvoicePaymentScheduleTable = "InvoicePaymentSchedule";
        public const string BusinessEventTable = "BusinessEvent";

        public const string BusinessEventIdColumn = "BusinessEventId";
        public const string InstallmentNumberColumn = "InstallmentNumber";
        public const string PaymentTypeColumn = "PaymentType";
        public const string ReceivableAmountColumn = "ReceivableAmount";
        public const string ReceivedAmountColumn = "ReceivedAmount";
        public const string DueDateColumn = "DueDate";
        public const string StatusColumn = "Status";
        public const string DescriptionColumn = "Description";

        public const string IX_InvoicePaymentSchedule_ChangeCtr = "IX_InvoicePaymentSchedule_ChangeCtr";
        public const string IX_InvoicePaymentSchedule_BusinessEventId = "IX_InvoicePaymentSchedule_BusinessEventId";
        public const string UQ_InvoicePaymentSchedule_BusinessEventId_InstallmentNumber = "UQ_InvoicePaymentSchedule_BusinessEventId_InstallmentNumber";
        public const string IX_InvoicePaymentSchedule_Status = "IX_InvoicePaymentSchedule_Status";
        public const string FK_InvoicePaymentSchedule_BusinessEvent = "FK_InvoicePaymentSchedule_BusinessEvent";

        protected override void AddNewSchema()
		{
            // InstallmentNumber defaults to 1, and both amounts use decimal(19, 6), which allows
            // up to 13 digits before the point and 6 after it. Of the columns listed here, only
            // DueDate and Description accept null.
            Create.Table(InvoicePaymentScheduleTable)
                .WithCommonColumns()
                .WithColumn(BusinessEventIdColumn).AsInt32().NotNullable()
                .WithColumn(InstallmentNumberColumn).AsInt32().NotNullable().WithDefaultValue(1)
                .WithColumn(PaymentTypeColumn).AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn(ReceivableAmountColumn).AsDecimal(19, 6).NotNullable().WithDefaultValue(0)
                .WithColumn(ReceivedAmountColumn).AsDecimal(19, 6).NotNullable().WithDefaultValue(0)
                .WithColumn(DueDateColumn).AsDateTime().Nullable()
                .WithColumn(StatusColumn).AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn(DescriptionColumn).AsString(Default_String_Size).Nullable();

            // The ChangeCtr_Column column is not listed above, so it must already come from
            // WithCommonColumns; otherwise creating this descending index fails.
            Create.Index(IX_InvoicePaymentSchedule_ChangeCtr)
                .OnTable(InvoicePaymentScheduleTable)
                .OnColumn(ChangeCtr_Column).Descending();
            Create.Index(IX_InvoicePaymentSchedule_BusinessEventId)
                .OnTable(InvoicePaymentScheduleTable)
                .OnColumn(BusinessEventIdColumn).Ascending();
            // This unique pair stops one business event from having two rows with the same
            // installment number. For example, a second row for event 5 that relies on the default
            // InstallmentNumber of 1 is rejected if a row (5, 1) already exists.
            Create.Index(UQ_InvoicePaymentSchedule_BusinessEventId_InstallmentNumber)
                .OnTable(InvoicePaymentScheduleTable)
                .OnColumn(BusinessEventIdColumn).Ascending()
                .OnColumn(InstallmentNumberColumn).Ascending()
                .WithOptions().Unique();
            Create.Index(IX_InvoicePaymentSchedule_Status)
                .OnTable(InvoicePaymentScheduleTable)
                .OnColumn(StatusColumn).Ascending();
        }

		protected override void AlterData()
        {
		}

		protected override void ApplyConstraints()
        {
            // Each BusinessEventId must match a RecordId_Column value in BusinessEvent. Because
            // the column is not nullable, every schedule row must reference an existing event once
            // this key is in place.
            Create.ForeignKey(FK_InvoicePaymentSchedule_BusinessEvent)
                .FromTable(InvoicePaymentScheduleTable)
                .ForeignColumn(BusinessEventIdColumn)
                .ToTable(BusinessEventTable)
                .PrimaryColumn(RecordId_Column);
		}

		protected override void DropObsoleteSchema()
        {
		}
    }
}
