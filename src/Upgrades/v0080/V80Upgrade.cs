/*
 * Migration 80 only adds schema by running the embedded script Create_MissingIndexes.sql; its
 * data, constraint and drop steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0080
{
	[Migration(80)]
	public class V80Upgrade : VersionUpgrade
	{
		protected override void AddNewSchema()
		{
			Execute.EmbeddedScript("Create_MissingIndexes.sql");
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
