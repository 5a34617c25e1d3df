/*
 * Registers migration 153 as a version upgrade whose four phase overrides are all empty, so
 * applying it changes no schema or data.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0153
{
    using FluentMigrator;

    [Migration(153)]
    public class V153Upgrade : VersionUpgrade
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
