/*
 * Declares migration 99, in which only the data step does anything: it runs a query that reads one
 * row of DbVersionInfo. The other three steps are empty.
 */
using FluentMigrator;
using JetBrains.Annotations;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0099
{
    [Migration(0099)]
    [UsedImplicitly]
    public class V99Upgrade : VersionUpgrade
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
