/*
 * Migration 92 adds a required integer SuperRateAssistantExecutionState column to PayrollSettings,
 * defaulting to 0.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0092
{
    using FluentMigrator;

    using VALNEVIK.Huxley.DataUpgrader.Extensions;

    [Migration(92)]
    public class V92Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            // The default of 0 lets NotNullable succeed on a PayrollSettings table that already
            // holds rows.
            this.Alter.Table("PayrollSettings").AddColumn("SuperRateAssistantExecutionState").AsInt32().NotNullable().WithDefaultValue(0);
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
