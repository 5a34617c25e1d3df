/*
 * Migration 138 changes no schema or constraints; its only step runs a query that reads one row of
 * DbVersionInfo while altering data.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0138
{
    [Migration(138)]
    public class V138Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            Execute.Sql("select top(1) * from DbVersionInfo");
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
