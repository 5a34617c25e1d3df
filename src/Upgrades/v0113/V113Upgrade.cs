/*
 * Adds a nullable ABN column to the superannuation fund table, then splits each stored product
 * name of the form "name&@abn" into two parts: the first is written back as the name and the
 * second goes into the new column. The split is handed to Task as a delegate. It reads the fund
 * rows through the migration processor and sends one update expression for each row that splits
 * into two or more parts. The same step sets the rate of the 'ABN' tax code to 49.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using FluentMigrator;
using FluentMigrator.Builders.Alter;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Delete;
using FluentMigrator.Builders.Update;
using FluentMigrator.Expressions;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner.Extensions;
using Microsoft.CSharp.RuntimeBinder;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using Newtonsoft.Json.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0113
{
	[Migration(113)]
	public class V113Upgrade : VersionUpgrade
	{
		public const string SuperFundsTable = "SuperannuationFund";
		public const string SuperProductNameColumn = "SuperProductName";
		public const string SuperProductAbnColumn = "SuperProductAbn";

		const string GetSuperProductNames = "select * from SuperannuationFund";

		protected override void AddNewSchema()
		{
			Alter.Table(SuperFundsTable).AddColumn(SuperProductAbnColumn).AsString(Default_String_Size).Nullable();
		}

		protected override void AlterData()
		{
			// The delegate writes into the ABN column added in AddNewSchema, so that column must
			// exist before it runs.
			Task.Add(SplitSuperNameAndAbn);

			Execute.Sql("UPDATE TaxCode SET Rate=49 WHERE Code='ABN'");
		}

		private static void SplitSuperNameAndAbn(IMigrationProcessor processor)
		{
			DataSet ds = processor.Read(GetSuperProductNames);
			// An empty result set leaves nothing to split.
			if (ds.Tables.Count == 0) return;

			foreach (DataRow row in ds.Tables[0].Rows)
			{
				if (!Convert.IsDBNull(row[SuperProductNameColumn]))
				{
					// RemoveEmptyEntries drops empty pieces. "Fund X&@12345" gives ["Fund X",
					// "12345"], while "&@12345" gives only ["12345"] and is skipped below. Parts
					// after the second are ignored.
					string[] productTokens = ((string)row[SuperProductNameColumn]).Split(new[] {"&@"}, StringSplitOptions.RemoveEmptyEntries);
					// There is some test data with some funny data, just want to confirm there are 2 '&@'-delimited parts.
					if (productTokens.Length > 1)
					{
						var setting = new List<KeyValuePair<string, object>>()
						                             {
						                                 new KeyValuePair<string, object>(SuperProductNameColumn, productTokens[0]),
						                                 new KeyValuePair<string, object>(SuperProductAbnColumn, productTokens[1])
						                             };

						// Each update targets only the row it was read from, matched on its record
						// id.
						var filter = new List<KeyValuePair<string, object>>
						                              {
						                                  new KeyValuePair<string, object>(RecordId_Column, row[RecordId_Column])
						                              };

						var expression = new UpdateDataExpression {TableName = SuperFundsTable, Set = setting, Where = filter};
						processor.Process(expression);
					}
				}
			}
		}


		protected override void ApplyConstraints()
		{
		}

		protected override void DropObsoleteSchema()
		{
		}
	}
}
