/*
 * Migration 317 gives all four VersionUpgrade overrides empty bodies, so it makes no schema or
 * data change of its own but still claims migration number 317.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0317
{
    [Migration(0317)] // Upgrading to 27.1
    public class V317Upgrade : VersionUpgrade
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
