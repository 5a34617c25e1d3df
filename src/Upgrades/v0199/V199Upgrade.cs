/*
 * Migration 199 has all four upgrade phases empty, so applying it changes neither schema nor data.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0199
{

    [Migration(199)]
    public class V199Upgrade : VersionUpgrade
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
