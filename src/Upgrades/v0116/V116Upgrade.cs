/*
 * Flags users as system or not through a new IsSystem column and creates the LinkedDocument table,
 * which pairs a business event lifecycle GUID with a document GUID. Both GUID links are required,
 * while UID is nullable with a default of Guid.Empty. The data, constraint and drop steps do
 * nothing.
 */
using System;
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

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0116
{
	[Migration(116)]
	public class V116Upgrade : VersionUpgrade
	{
		public const string UserTable = "User";
		public const string IsSystemColumn = "IsSystem";

		public const string LinkedDocumentTable = "LinkedDocument";
		public const string RecordIdColumn = "RecordID";
		public const string ChangeCtrColumn = "ChangeCtr";
		public const string BusinessEventLifecycleUidColumn = "BusinessEventLifecycleUID";
		public const string DocumentIdColumn = "DocumentID";
		public const string UidColumn = "UID";

		protected override void AddNewSchema()
		{
			// NotNullable with a default of false makes every existing user a non-system user.
			Alter.Table(UserTable).AddColumn(IsSystemColumn).AsBoolean().NotNullable().WithDefaultValue(false);

			// Its UID column is dropped and re-added through the shared helper in the V117
			// upgrade.
			Create.Table(LinkedDocumentTable).WithCommonColumns()
					.WithColumn(BusinessEventLifecycleUidColumn).AsGuid().NotNullable()
					.WithColumn(DocumentIdColumn).AsGuid().NotNullable()
					.WithColumn(UidColumn).AsGuid().Nullable().WithDefaultValue(Guid.Empty);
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
