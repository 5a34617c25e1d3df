/*
 * Adds the shared UID and timestamp columns to the bank feed account table, and only the timestamp
 * columns to LinkedDocument, which got its UID in the V117 upgrade. The data, constraint and drop
 * steps are empty.
 */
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

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0118
{
	[Migration(118)]
	public class V118Upgrade : VersionUpgrade
	{
		public const string BankFeedAccountTable = "BankFeedAccount";
		public const string UidColumn = "UID";
		public const string LinkedDocumentTable = "LinkedDocument";

		protected override void AddNewSchema()
		{
			// The column names and types come from the base-class helpers, not from this class.
			AddUidColumnToTable(BankFeedAccountTable);
			AddTimestampColumnsToTable(BankFeedAccountTable);
			AddTimestampColumnsToTable(LinkedDocumentTable);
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
