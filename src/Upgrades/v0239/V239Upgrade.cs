/*
 * Migration 239 changes nothing in the schema or data: all four of its upgrade steps are empty, so
 * applying it only advances the version.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0239
{
    [Migration(239)]
    public class V239Upgrade : VersionUpgrade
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
