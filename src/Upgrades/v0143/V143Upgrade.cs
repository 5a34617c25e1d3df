/*
 * Migration 143 inserts one row into the ReportablePaymentSummaryField table. It does so only when
 * that table already holds at least one row. No schema changes are made. The work is passed to
 * Task.Add as a delegate that receives the migration processor, so the row count is read and the
 * insert sent through that processor instead of being declared as a migration expression.
 */
using System;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0143
{
    [FluentMigrator.Migration(143)]
    public class V143Upgrade : VersionUpgrade
    {
        private const string ReportablePaymentSummaryFieldTable = "ReportablePaymentSummaryField";

        private const string ExemptFringeBenefitName = "Exempt Reportable Fringe Benefit";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            Task.Add(InsertExemptFringeBenefitsSummaryRecord);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private static void InsertExemptFringeBenefitsSummaryRecord(FluentMigrator.IMigrationProcessor processor)
        {
            // Count(RecordID) comes back as a boxed scalar in the first cell of the first table of
            // the returned DataSet, and Convert.ToInt32 unboxes it. An empty table gives 0, so the
            // insert is skipped.
            var records = Convert.ToInt32(processor.Read($"SELECT Count(RecordID) from {ReportablePaymentSummaryFieldTable}").Tables[0].Rows[0][0]);
            if (records > 0)
            {
                // The anonymous type's property names become the column names of the insert.
                // RecordID is not set here.
                var insertValues = new
                {
                    Version = 1,
                    ChangeCtr = 0,
                    Name = ExemptFringeBenefitName,
                    DisplayOrder = 5
                };

                var insertExpression = new InsertDataExpressionBuilder()
                    .IntoTable(ReportablePaymentSummaryFieldTable)
                    .Row(insertValues)
                    .Expression;
                // Process sends the built insert expression straight to the processor inside the
                // delegate.
                processor.Process(insertExpression);
            }
        }
    }
}
