/*
 * Migration 93 changes no schema; its data step only runs a single-row SELECT against
 * DbVersionInfo, whose result is not read.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0093
{
    using FluentMigrator;

    [Migration(93)]
    public class V93Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            this.Execute.Sql("select top(1) * from DbVersionInfo");
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
