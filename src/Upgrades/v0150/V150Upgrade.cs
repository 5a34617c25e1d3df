/*
 * Removes the composite EmployeePayEvent index added by V149Upgrade; the other three steps do
 * nothing.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0150
{
    [Migration(150)]
    public class V150Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
            // The check lets the upgrade succeed where the index is already gone.
            if (Schema.Table("EmployeePayEvent").Index("UQ_EmployeePayEvent_EmployeePaymentEventIdPayrunId").Exists())
            {
                Delete.Index("UQ_EmployeePayEvent_EmployeePaymentEventIdPayrunId").OnTable("EmployeePayEvent");
            }
        }
    }
}
