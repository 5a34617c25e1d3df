/*
 * Migration 159 adds a nullable integer EtpReason column to BusinessEvent; its other three phases
 * do nothing.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0159
{
    using FluentMigrator;

    [Migration(159)]
    public class V159Upgrade : VersionUpgrade
    {
        public const string Table_BusinessEvent = "BusinessEvent";
        public const string Column_EtpReason = "EtpReason";

        protected override void AddNewSchema()
        {
            // Because the column allows null, rows already in the table get null and no default
            // value is needed.
            this.Alter.Table(Table_BusinessEvent)
                .AddColumn(Column_EtpReason).AsInt32().Nullable();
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
