/*
 * Migration 84 reseeds identity columns on SQL CE for two payroll tables when their next identity
 * value is not above the largest RecordId. The data step queues one task per table. Each task
 * reads the next identity value and the largest RecordId, then resets the seed to that maximum
 * plus one.
 */
using System.Linq;

using FluentMigrator;
using FluentMigrator.Builders.Select;
using FluentMigrator.Expressions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0084
{
	[Migration(84)]
	public class V84Upgrade : VersionUpgrade
	{
		protected override void AddNewSchema()
		{
		}

		protected override void AlterData()
		{
			// On other databases nothing is queued, so this migration does no work there.
			if (IsSqlCe)
			{
				Task.Add(ReseedIdentityForTablePayRunTimesheetSelection);
				Task.Add(ReseedIdentityForTableProcessPayrollEmployeeFilter);
			}
		}

		protected override void ApplyConstraints()
		{
		}

		protected override void DropObsoleteSchema()
		{
		}

		private void ReseedIdentityForTablePayRunTimesheetSelection(IMigrationProcessor processor)
		{
			ReseedIdentityForTable(processor, "PayRunTimesheetSelection");
		}

		private void ReseedIdentityForTableProcessPayrollEmployeeFilter(IMigrationProcessor processor)
		{
			ReseedIdentityForTable(processor, "ProcessPayrollEmployeeFilter");
		}

		private void ReseedIdentityForTable(IMigrationProcessor processor, string tableName)
		{
			var identity = processor.GetNextIdentityId("", tableName, RecordId_Column);

			if (identity != null)
			{
				var maxRecordId = GetMaxRecordId(processor, tableName);

				if (maxRecordId != null)
				{
					// If the next identity is 5 and the largest RecordId is 7, this runs
					// IDENTITY(8,1). If the next identity is already 8, nothing runs.
					if (identity <= maxRecordId)
						processor.Execute("ALTER TABLE {0} ALTER COLUMN {1} IDENTITY({2},1)", tableName, RecordId_Column, maxRecordId + 1);
				}
			}
		}

		private static int? GetMaxRecordId(IMigrationProcessor processor, string tableName)
		{
			var dataExpression = new SelectDataExpressionBuilder()
				.Column(RecordId_Column)
				.From(tableName)
				.ToExpression();

			// Sorting in descending order puts the largest RecordId first for FirstOrDefault.
			var records = processor.Process(dataExpression).ToList().Select(x => x.RecordId).OrderByDescending(x => x).ToList();

			return records.FirstOrDefault();
		}
	}
}
