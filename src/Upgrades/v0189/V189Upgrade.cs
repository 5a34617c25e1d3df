/*
 * Registers migration 189 with FluentMigrator. All four upgrade phases are empty, so applying it
 * changes neither schema nor data.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0189
{

    [Migration(189)]
    public class V189Upgrade : VersionUpgrade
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
        }
    }
}
