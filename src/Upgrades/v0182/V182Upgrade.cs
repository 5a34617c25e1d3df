/*
 * Registers migration 182 with FluentMigrator; all four VersionUpgrade stage overrides are empty,
 * so this version makes no schema or data changes of its own.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0182
{
    [Migration(182)]
    public class V182Upgrade : VersionUpgrade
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
