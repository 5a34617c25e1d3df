/*
 * Migration 145 overrides all four phases with empty bodies, so applying it changes no schema or
 * data.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0145
{
    [FluentMigrator.Migration(145)]
    public class V145Upgrade : VersionUpgrade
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
