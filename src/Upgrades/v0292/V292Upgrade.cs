/*
 * Registers migration 292 with FluentMigrator; all four upgrade steps are overridden with empty
 * bodies, so it changes no schema or data.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0292
{
    [Migration(292)]
    public class V292Upgrade : VersionUpgrade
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
