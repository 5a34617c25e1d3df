/*
 * Migration 325 gives all four VersionUpgrade overrides empty bodies, so applying it makes no
 * schema or data change of its own while still claiming migration number 325.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0325
{
    [Migration(0325)] // Upgrading to 27.1
    public class V325Upgrade : VersionUpgrade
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
