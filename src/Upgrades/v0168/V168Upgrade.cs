/*
 * Upgrade 168 is registered with the runner but changes nothing; every phase is empty, so applying
 * it only records the version.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0168
{
    using FluentMigrator;
    using System.Data;

    [Migration(168)]
    public class V168Upgrade : VersionUpgrade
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
