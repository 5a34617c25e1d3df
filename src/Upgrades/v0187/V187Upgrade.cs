using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0187
{
    /// <summary>
    /// Every phase is empty, so applying 187 changes no schema or data.
    /// </summary>
    [Migration(187)]
    public class V187Upgrade : VersionUpgrade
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
