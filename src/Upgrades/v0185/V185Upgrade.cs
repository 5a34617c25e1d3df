/*
 * Registers migration 185 with FluentMigrator; all four VersionUpgrade stage overrides are empty,
 * so this version makes no schema or data changes of its own.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0185
{
    [Migration(185)]
    public class V185Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema ()
        {
        }

        protected override void AlterData ()
        {
        }

        protected override void ApplyConstraints ()
        {
        }

        protected override void DropObsoleteSchema ()
        {
        }
    }
}
