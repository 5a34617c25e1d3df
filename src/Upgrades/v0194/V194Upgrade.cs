/*
 * Registers migration 194 with FluentMigrator. Its four upgrade phases are empty, so running it
 * alters neither schema nor data.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0194
{

    [Migration(194)]
    public class V194Upgrade : VersionUpgrade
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
