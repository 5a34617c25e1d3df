using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0081
{
	[Migration(81)]
	public class V81Upgrade : VersionUpgrade
	{
		protected override void AddNewSchema()
		{
		}

		/// <summary>
		/// This query only reads DbVersionInfo; version 81 changes no schema or data.
		/// </summary>
		protected override void AlterData()
		{
			// Check if version is current value in MasterDatabase (asserted by NETLive ProcessVersionChange())
			Execute.Sql("select top(1) * from DbVersionInfo");
		}

		protected override void ApplyConstraints()
		{
		}

		protected override void DropObsoleteSchema()
		{
		}
	}
}
