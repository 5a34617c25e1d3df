/*
 * Registers migration 288 with FluentMigrator; all four upgrade steps are overridden with empty
 * bodies, so it changes no schema or data.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0288
{
    [Migration(288)]
    public class V288Upgrade : VersionUpgrade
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
