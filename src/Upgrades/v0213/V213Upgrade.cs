/*
 * Migration 213 gives all four VersionUpgrade overrides empty bodies, so it makes no schema or
 * data change of its own but still claims migration number 213.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0213
{
    [Migration(213)] // Upgrading to 26.5
    public class V213Upgrade : VersionUpgrade
    {
        #region Overrides of VersionUpgrade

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

        #endregion
    }
}
