using System.Data;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0132;

[Migration(132)]
public class V132Upgrade : VersionUpgrade
{
	protected override void AddNewSchema() {}

	protected override void AlterData()
	{
        Task.Add(RestoreMissingEofyAdjustmentLines);
    }

	protected override void ApplyConstraints() {}

	protected override void DropObsoleteSchema() {}

    private static void RestoreMissingEofyAdjustmentLines(IMigrationProcessor processor)
    {
        // Recreation of eofy adjustment lines if the user has done (business event id issue) and (rollback fy) on a previous version of VALNEVIK Card File.
        // When the error was occurring card file would only do the rollback on the fy period but it would not actually revert the accounts back to what
        // what they were before eofy adjustments.
        // Card File v4.48 fixed the issue. However for the users that had already run into the issue their data is incorrect.
        // This fix will restore the eofy adjustment business event transactions using the data from their rollback.
        var missingAdjustmentLines = processor.Read($@"SELECT BusinessEvent.RecordId FROM BusinessEvent WHERE Description = 'GJ000000' AND Memo = 'End of Year Adjustment' AND NOT EXISTS (SELECT 1 FROM BusinessEventLine WHERE BusinessEventLine.ParentBusinessEventId = BusinessEvent.RecordId)");
        {
            // With no result table there is nothing to repair.
            if (missingAdjustmentLines.Tables.Count == 0) return;
            foreach (DataRow row in missingAdjustmentLines.Tables[0].Rows)
            {
                var busEvtId = Convert.ToInt32(row[RecordId_Column]);
                // We look for the rollback line which will provide us with the correct values that card file processed when doing the eofy adjustment.
                // There can be multiple rollback lines on a single EOFY.
                var sql = $@"SELECT * FROM BusinessEventLine JOIN BusinessEvent On BusinessEventLine.ParentBusinessEventId = BusinessEvent.RecordId WHERE BusinessEvent.Description = 'GJ000000' AND BusinessEvent.Memo = 'Reversal; End of Year Adjustment' AND BusinessEvent.ReversalBusinessEventId = {busEvtId}";
                // busEvtId is an int, so only digits are placed in this SQL.
                var reversalLines = processor.Read(sql);
                {
                    // An adjustment with no reversal to copy from stops the whole upgrade with
                    // this exception rather than being skipped.
                    if (reversalLines.Tables[0].Rows.Count == 0)
                    {
                        throw new DataException("Could not find Rollback Financial Year lines for recreation of missing Eofy Adjustment lines");
                    }
                    // One adjustment line is inserted per reversal line, so the counts match.
                    foreach (DataRow rollBackLine in reversalLines.Tables[0].Rows)
                    {
                        InsertMissingEventLine(processor, rollBackLine, busEvtId);
                    }
                }
            }
        }
    }

    private static void InsertMissingEventLine(IMigrationProcessor processor, DataRow rollbackLine, int eofyAdjBusEvtId)
    {
        // The created eofy adjustment business event transaction must flip the journal entries from the rollack.
        // i.e. Dr RetainedEarnings Cr ExpenseAcct should be changed to Cr RetainedEarnings and Dr ExpenseAcct
        bool isCreditLine = Convert.ToBoolean(rollbackLine["IsCredit"]);
        // Account, amount, line number and type are copied unchanged; only the parent event and
        // the debit/credit side differ. For example, a reversal line crediting 100 to an account
        // becomes a debit of 100 to it.
        var insert = new
        {
            AccountId = rollbackLine["AccountId"],
            ParentBusinessEventId = eofyAdjBusEvtId,
            Amount = rollbackLine["Amount"],
            IsCredit = !isCreditLine, // Flip the dr/cr
            LineNumber = rollbackLine["LineNumber"],
            Type = rollbackLine["Type"],
        };

        var expression = new InsertDataExpressionBuilder()
            .IntoTable("BusinessEventLine")
            .Row(insert)
            .Expression;
        processor.Process(expression);
    }
}
