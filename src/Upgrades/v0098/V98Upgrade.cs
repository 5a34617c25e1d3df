/*
 * Migration 98 repairs the Activity value of EmployeePayrollCategoryRegister rows for the current
 * payroll year whose stored Activity differs from a total rebuilt out of posted employee payment
 * events. AlterData queues FixEmpPayCatRegisterData, which reads the mismatched groups with
 * InvalidEmpPayRegisterDataQry and, row by row, sends an UPDATE copying the rebuilt CalcActivity
 * into Activity on the register row whose RecordID the query reports. The query reads the Month
 * column that migration 96 added and filled, so that migration must run first.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0098
{
    using System.Collections.Generic;
    using System.Data;

    using FluentMigrator;
    using FluentMigrator.Expressions;

    [Migration(98)]
    public class V98Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Updates go to this table, while the query takes year and category from the
        /// EmployeePayrollCategoryRegisters table, joined by EmployeePayrollCategoryRegistersId.
        /// </summary>
        private const string DbTableRegister = "EmployeePayrollCategoryRegister";
        private const string DbColumnRecordId = "RecordID";
        /// <summary>
        /// The only column this migration writes; Adjustment and the other register columns keep
        /// their values.
        /// </summary>
        private const string DbColumnActivity = "Activity";
        /// <summary>
        /// The inner union stacks three sources under the column names of its first SELECT: stored
        /// register rows for PayrollSettings.CurrentYear with Period = Month + 1 and CalcActivity
        /// 0; one row per entitlement event line with negated Hours as CalcActivity; and payment
        /// event lines summed per employee, category, year and month, taking Hours for Type 4 lines
        /// and Amount otherwise. Events count when dated July to December of the previous calendar
        /// year or January to June of CurrentYear. The outer query groups by employee, category,
        /// year and period and keeps only groups whose summed Activity differs from summed
        /// CalcActivity; Adjustment is not compared.
        /// </summary>
        private const string InvalidEmpPayRegisterDataQry = "SELECT \r\n" +
                                                            "SUM(register.EmployeePayrollCategoryRegisterId) AS EmployeePayrollCategoryRegisterId, card.RecordID AS CardId, card.Name, card.Name2, register.PayrollCategoryId, cat.Description, register.Year, register.Period,\r\n" +
                                                            "     SUM(register.CalcActivity) AS CalcActivity, SUM(register.Activity) AS Activity, SUM(register.Adjustment) AS Adjustment, emp.TerminationDetailsId AS TerminatedEmployee,\r\n" +
                                                            "         (case cat.Type when 2 then 'WagesPayrollCategory'\r\n" +
                                                            "             when 3 then 'DeductionPayrollCategory'\r\n" +
                                                            "             when 4 then 'EntitlementPayrollCategory'\r\n" +
                                                            "             when 5 then 'ExpensePayrollCategory'\r\n" +
                                                            "             when 6 then 'WagesGroupPayrollCategory'\r\n" +
                                                            "             when 7 then 'TaxPayrollCategory'\r\n" +
                                                            "             when 8 then 'SuperannuationDeductionBeforeTaxPayrollCategory'\r\n" +
                                                            "             when 9 then 'SuperannuationDeductionAfterTaxPayrollCategory'\r\n" +
                                                            "             when 10 then 'SuperannuationExpensePayrollCategory'\r\n" +
                                                            "             when 11 then 'SuperannuationExpensePayrollCategory'\r\n" +
                                                            "             else 'Unknown' end) as Category\r\n" +
                                                            "FROM (\r\n" +
                                                            "      SELECT reg.RecordId AS EmployeePayrollCategoryRegisterId, regs.EmployeePayrollDetailsId, regs.PayrollCategoryId, regs.Year, (reg.Month + 1) AS Period /* reg.Period */, reg.Activity, reg.Adjustment, 0.0 As CalcActivity \r\n" +
                                                            "        FROM EmployeePayrollCategoryRegisters regs\r\n" +
                                                            "      INNER JOIN PayrollSettings setup ON regs.Year = setup.CurrentYear\r\n" +
                                                            "        INNER JOIN EmployeePayrollCategoryRegister AS reg ON regs.RecordId = reg.EmployeePayrollCategoryRegistersId\r\n" +
                                                            "        -- CUSTOM CODE START\r\n" +
                                                            "        UNION ALL\r\n" +
                                                            "      SELECT 0 AS EmployeePayrollCategoryRegisterId, entEvt.RecordID, entEvt.PayrollCategoryId, entEvt.Year,\r\n" +
                                                            "              (CASE WHEN (entEvt.Month + 6) > 12 THEN (entEvt.Month + 6) - 12 ELSE (entEvt.Month + 6) END) AS Period,\r\n" +
                                                            "               0.0 AS Activity, 0.0 AS Adjustment, entEvt.Hours AS CalcActivity\r\n" +
                                                            "      FROM (\r\n" +
                                                            "            SELECT emp.RecordID, setup.CurrentYear AS Year, DatePart(mm, pe.DateOccurred) AS Month,\r\n" +
                                                            "                     4 AS Type, pel.EntitlementPayrollCategoryId AS PayrollCategoryId, 0 AS Amount, pel.Hours * -1 AS Hours\r\n" +
                                                            "                              FROM BusinessEvent pe\r\n" +
                                                            "            INNER JOIN EmployeePayrollDetails emp ON pe.CardId = emp.EmployeeId\r\n" +
                                                            "            INNER JOIN EmployeePaymentEventLine pel   ON pe.RecordID = pel.EmployeePaymentEventId\r\n" +
                                                            "            INNER JOIN PayrollSettings setup\r\n" +
                                                            "                  ON (DATEPART(yyyy, pe.DateOccurred) = (setup.CurrentYear - 1) AND DATEPART(mm, pe.DateOccurred) > 6)\r\n" +
                                                            "                       OR (DATEPART(yyyy, pe.DateOccurred) = setup.CurrentYear AND DATEPART(mm, pe.DateOccurred) <= 6)\r\n" +
                                                            "                  WHERE pel.EntitlementPayrollCategoryId IS NOT NULL\r\n" +
                                                            "            GROUP BY emp.RecordID, setup.CurrentYear, pe.DateOccurred, pel.RecordID, pel.Type,\r\n" +
                                                            "                       pel.PayrollCategoryId, pel.EntitlementPayrollCategoryId, pel.Amount, pel.Hours\r\n" +
                                                            "      ) AS entEvt\r\n" +
                                                            "        -- CUSTOM CODE END\r\n" +
                                                            "        UNION ALL\r\n" +
                                                            "      SELECT 0 AS EmployeePayrollCategoryRegisterId, payEvt.RecordID, payEvt.PayrollCategoryId, payEvt.Year,\r\n" +
                                                            "              (CASE WHEN (payEvt.Month + 6) > 12 THEN (payEvt.Month + 6) - 12 ELSE (payEvt.Month + 6) END) AS Period,\r\n" +
                                                            "               0.0 AS Activity, 0.0 AS Adjustment, SUM(CASE WHEN payEvt.Type = 4 THEN payEvt.Hours ELSE payEvt.Amount END) AS CalcActivity\r\n" +
                                                            "      FROM (\r\n" +
                                                            "            SELECT emp.RecordID, setup.CurrentYear AS Year, DatePart(mm, pe.DateOccurred) AS Month,\r\n" +
                                                            "                     pel.Type, pel.PayrollCategoryId, pel.Amount, pel.Hours FROM BusinessEvent pe\r\n" +
                                                            "            INNER JOIN EmployeePayrollDetails emp ON pe.CardId = emp.EmployeeId\r\n" +
                                                            "            INNER JOIN EmployeePaymentEventLine pel   ON pe.RecordID = pel.EmployeePaymentEventId\r\n" +
                                                            "            INNER JOIN PayrollSettings setup\r\n" +
                                                            "                  ON (DATEPART(yyyy, pe.DateOccurred) = (setup.CurrentYear - 1) AND DATEPART(mm, pe.DateOccurred) > 6)\r\n" +
                                                            "                                    OR (DATEPART(yyyy, pe.DateOccurred) = setup.CurrentYear AND DATEPART(mm, pe.DateOccurred) <= 6)\r\n" +
                                                            "            GROUP BY emp.RecordID, setup.CurrentYear, pe.DateOccurred, pel.RecordID, pel.Type,\r\n" +
                                                            "                       pel.PayrollCategoryId, pel.Amount, pel.Hours\r\n" +
                                                            "      ) AS payEvt\r\n" +
                                                            "      GROUP BY payEvt.RecordID, payEvt.PayrollCategoryId, payEvt.Year, payEvt.Month\r\n" +
                                                            ") AS register\r\n" +
                                                            "INNER JOIN EmployeePayrollDetails emp ON register.EmployeePayrollDetailsId = emp.RecordId\r\n" +
                                                            "INNER JOIN Card card ON emp.EmployeeId = card.RecordID\r\n" +
                                                            "INNER JOIN PayrollCategory cat ON register.PayrollCategoryId = cat.RecordID\r\n" +
                                                            "GROUP BY register.EmployeePayrollDetailsId, card.RecordID, card.Name, card.Name2, register.PayrollCategoryId, cat.Description, register.Year, register.Period, cat.Type, emp.TerminationDetailsId\r\n" +
                                                            "HAVING (SUM(register.Activity) <> SUM(register.CalcActivity))\r\n" +
                                                            "";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            // Registers the repair as a task that receives the migration processor, which it needs
            // for both the read and the updates.
            this.Task.Add(this.FixEmpPayCatRegisterData);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        /// <summary>
        /// Event rows turn their calendar month into a period as Month + 6, less 12 when above 12,
        /// so July becomes 1, September 15 - 12 = 3 and June 12. A stored row with Month 2 gets
        /// Period 2 + 1 = 3, so it lands in the same group as September events. Each returned group
        /// is then written back with one UPDATE.
        /// </summary>
        private void FixEmpPayCatRegisterData(IMigrationProcessor processor)
        {
            // The query runs once and its result is held in a DataSet before any update is sent,
            // so the updates below cannot change which groups were selected.
            var data = processor.Read(InvalidEmpPayRegisterDataQry);

            // Without a result table there is nothing to repair.
            if (data.Tables.Count == 0)
            {
                return;
            }

            // For example, if a stored row for September holds Activity 38 while that month's
            // payment lines sum to 40, the group is returned with CalcActivity 40 and the row's
            // Activity becomes 40; groups whose sums already match are never returned.
            foreach (DataRow row in data.Tables[0].Rows)
            {
                // Activity is overwritten with the rebuilt total, in which entitlement lines count
                // with their hours negated, so 7.6 hours taken lowers that category's CalcActivity
                // by 7.6.
                var set = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>(DbColumnActivity, row["CalcActivity"])
                };

                // The key is the group's summed EmployeePayrollCategoryRegisterId. Event rows add
                // 0 to it, so it equals the stored row's RecordId when the group holds exactly one
                // stored row, and 0 when the group holds only event rows, as for a month with
                // events but no stored register row.
                var where = new List<KeyValuePair<string, object>>
                    { new KeyValuePair<string, object>(DbColumnRecordId, row["EmployeePayrollCategoryRegisterId"]) };

                // Built as an UpdateDataExpression so the processor generates the UPDATE from the
                // table name and the Set and Where pairs.
                var expression = new UpdateDataExpression()
                                     {
                                         TableName = DbTableRegister,
                                         Set = set,
                                         Where = where
                                     };

                // Each update is handed to the processor as soon as it is built, giving one
                // statement per mismatched group.
                processor.Process(expression);
            }
        }
    }
}
