/*
 * Reads the first row of DbVersionInfo as its only step; this version changes no table, column,
 * constraint or stored value.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0109
{
    [Migration(109)]
    public class V109Upgrade : VersionUpgrade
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
