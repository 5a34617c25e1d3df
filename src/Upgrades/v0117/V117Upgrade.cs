/*
 * Replaces LinkedDocument's UID column with the one the shared helper adds. It then creates a
 * "(SYSTEM)" user flagged as admin, read-only and system, and gives that user role 1. The IsSystem
 * column it sets comes from the V116 upgrade.
 */
using System.Linq;
using System.Linq.Expressions;
using FluentMigrator;
using FluentMigrator.Builders.Alter;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Index;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Builders.Delete;
using FluentMigrator.Expressions;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner.Extensions;
using Microsoft.CSharp.RuntimeBinder;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using Newtonsoft.Json.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0117
{
	[Migration(117)]
	public class V117Upgrade : VersionUpgrade
	{
		public const string LinkedDocumentTable = "LinkedDocument";
		public const string UidColumn = "UID";

		protected override void AddNewSchema()
		{
			// The old column is dropped first so the helper can add a column with the same name.
			Delete.Column(UidColumn).FromTable(LinkedDocumentTable);

			AddUidColumnToTable(LinkedDocumentTable);
		}

		protected override void AlterData()
		{
			Execute.Sql("insert into [User] ([UserName], [IsInactive], [IsAdmin], [IsReadOnly], [IsSystem]) values ('(SYSTEM)', 0, 1, 1, 1)");

			// Finds the user just inserted by name and IsSystem, so this must follow the insert
			// above. Each matching user gets one UserRole row.
			Execute.Sql("insert into [UserRole] ([UserId], [RoleId]) select u.RecordId, 1 from [User] u where u.[UserName]='(SYSTEM)' and u.[IsSystem]=1 ");
		}

		protected override void ApplyConstraints()
		{

		}

		protected override void DropObsoleteSchema()
		{

		}
	}
}
