/*
 * Adds a nullable integer CustomerPaymentId column to BusinessEvent in the schema step, and a
 * foreign key constraint on that column in the constraints step. The data and cleanup steps do
 * nothing.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using System;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0200
{
    [Migration(200)]
    public class V200Upgrade : VersionUpgrade
    {
        public const string BusinessEventTable = "BusinessEvent";
        public const string CustomerPaymentIdColumn = "CustomerPaymentId";
        public const string BusinessEventCustomerPaymentForeignKey = "FK_BusinessEvent_CustomerPayment";

        #region Schema
        protected override void AddNewSchema()
        {
            //add new column to table.
            Alter.Table(BusinessEventTable).AddColumn(CustomerPaymentIdColumn).AsInt32().Nullable();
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
            Create.ForeignKey(BusinessEventCustomerPaymentForeignKey)
                .FromTable(BusinessEventTable).ForeignColumn(CustomerPaymentIdColumn)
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
