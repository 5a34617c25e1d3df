/*
 * Migration 198 changes data only, queuing two tasks through Task.Add that each run against the
 * migration processor. One task turns off IncludeInGstReturn for the tax code with Code "GOI" when
 * the licence's compliance region is NewZealand. The other deletes the accounts named 'GST
 * Collected' and 'GST Paid', with their register, budget and balance rows. It does this only if
 * ExcludeARLForms is set, nothing still refers to those accounts, their amounts total zero and a
 * 'GST Balance' account exists. ContainsZeroRecords runs each of these checks.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0198
{
    using FluentMigrator;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// This class executes post and pre build upgrade required for the 2026.3 version
    /// </summary>
    [Migration(198)]
    public class V198Upgrade : VersionUpgrade
    {
        /// <summary>
        /// This constant holds the TaxCode Table name
        /// </summary>
        public const string TaxCodeTable = "TaxCode";

        /// <summary>
        /// This constant holds the Account Table name
        /// </summary>
        public const string AccountTable = "Account";

        /// <summary>
        /// This constant holds the Code column name
        /// </summary>
        public const string TaxCodeCodeColumn = "Code";

        /// <summary>
        /// This constant holds the IncludeInGstReturn column name
        /// </summary>
        public const string TaxCodeIncludeInGstReturnColumn = "IncludeInGstReturn";

        /// <summary>
        /// Use this to add new tables and columns.
        /// </summary>
        protected override void AddNewSchema()
        {
            //Do Nothing
        }

        /// <summary>
        /// Use this to update data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            Task.Add(UpdateGOITaxCodeForNZRegionDeleteGSTAccounts);
            Task.Add(DeleteGSTCollectedGSTPaidAccount);
        }

        /// <summary>
        /// Use this to set constraints (indexes, foreign keys) for new tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
            //Do Nothing
        }

        /// <summary>
        /// Use this to drop old tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
            //Do Nothing
        }

        private static void UpdateGOITaxCodeForNZRegionDeleteGSTAccounts(IMigrationProcessor processor)
        {
            const string query = "SELECT TOP 1 ComplianceRegion FROM Licence";
            // If Licence has no rows, FirstOrDefault yields null, so HasValue is false and no tax
            // code is changed.
            var currentComplianceRegion = processor.ExecuteQuery<int?>(query).FirstOrDefault();
            // Convert.ToInt32 turns the enum member into its underlying integer so it can be
            // compared with the stored column value.
            if (currentComplianceRegion.HasValue && currentComplianceRegion.Value == Convert.ToInt32(ComplianceRegion.NewZealand))
            {
                processor.Process(new FluentMigrator.Expressions.UpdateDataExpression
                {
                    TableName = TaxCodeTable,
                    Set = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(TaxCodeIncludeInGstReturnColumn, false) },
                    Where = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(TaxCodeCodeColumn, "GOI") },
                });
            }
        }

        private static void DeleteGSTCollectedGSTPaidAccount(IMigrationProcessor processor)
        {
            const string query = "SELECT TOP 1 ExcludeARLForms FROM CompanySettings";
            // With no CompanySettings row, FirstOrDefault returns false and the whole deletion is
            // skipped.
            if (processor.ExecuteQuery<bool>(query).FirstOrDefault())
            {
                // Four counts of tax code, journal line and default account rows that point at
                // either account; if any count is nonzero, the deletion is abandoned.
                if (ContainsZeroRecords<int?>(new List<string>
                {
                    "SELECT COUNT(tcca.TaxCodeId) FROM TaxCodeCollectedAccount tcca JOIN Account ACC ON ACC.RecordID=tcca.AccountRecordId WHERE ACC.AccountName in ('GST Collected','GST Paid')",
                    "SELECT COUNT(tcpa.TaxCodeId) FROM TaxCodePaidAccount tcpa JOIN Account ACC ON ACC.RecordID=tcpa.AccountRecordId WHERE ACC.AccountName in ('GST Collected','GST Paid')",
                    "SELECT COUNT(JL.RecordID) FROM JournalLine JL JOIN Account ACC ON ACC.RecordID= JL.AccountRecordId WHERE ACC.AccountName in ('GST Collected','GST Paid')",
                    "SELECT COUNT(CDA.RecordID) FROM CompanyDefaultAccount CDA JOIN Account ACC ON ACC.RecordID=CDA.AccountRecordId WHERE ACC.AccountName in ('GST Collected','GST Paid')",
                }, processor) == false)
                { return; }
                // SUM yields NULL when no rows match, which ContainsZeroRecords counts as zero, so
                // accounts with no budget, balance or register rows still pass; any nonzero total
                // stops the deletion.
                if (ContainsZeroRecords<decimal?>(new List<string>
                {
                    "SELECT SUM(Amount) FROM AccountBudget AB JOIN Account ACC ON ACC.RecordID=AB.AccountId WHERE ACC.AccountName in ('GST Collected','GST Paid')",
                    "SELECT SUM(AB.CurrentBalance) FROM AccountBalance AB JOIN Account ACC ON ACC.RecordID=AB.AccountId WHERE ACC.AccountName in ('GST Collected','GST Paid')",
                    "SELECT SUM(AR.Activity+AR.Adjustment) FROM  [AccountRegister] AR JOIN Account ACC ON ACC.RecordID=AR.AccountId WHERE ACC.AccountName in ('GST Collected','GST Paid')",
                }, processor) == false)
                { return; }

                // The test is reversed here: it returns when the count is zero, so deletion goes
                // ahead only if a 'GST Balance' account exists (count 1 gives false and execution
                // continues).
                if (ContainsZeroRecords<int?>(new List<string>
                {
                    "SELECT COUNT(RecordID) FROM Account WHERE AccountName = 'GST Balance'",
                }, processor) == true)
                { return; }

                // Rows keyed by AccountId are removed before the Account rows, so no register,
                // budget or balance row is left pointing at a deleted account.
                var queryList = new List<string>();
                queryList.Add("DELETE AccountRegister WHERE AccountId IN (SELECT recordID FROM Account WHERE AccountName in ('GST Collected','GST Paid'))");
                queryList.Add("DELETE AccountBudget WHERE AccountId IN (SELECT recordID FROM Account WHERE AccountName in ('GST Collected','GST Paid')) ");
                queryList.Add("DELETE AccountBalance WHERE AccountId IN (SELECT recordID FROM Account WHERE AccountName in ('GST Collected','GST Paid')) ");
                queryList.Add("DELETE Account WHERE AccountName in ('GST Collected','GST Paid')");

                foreach (var query1 in queryList)
                {
                    processor.ExecuteNonQuery(query1);
                }
            }
        }

        /// <summary>
        /// Returns true for an empty list, and otherwise only when every query's first value is
        /// null or converts to zero. It stops at the first nonzero value; for counts 0, 0, 3 it
        /// returns false and the fourth query never runs.
        /// </summary>
        private static bool ContainsZeroRecords<T>(List<string> validationqueries, IMigrationProcessor processor)
        {
            foreach (var validationquery in validationqueries)
            {
                var recordCount = processor.ExecuteQuery<T>(validationquery).FirstOrDefault();
                // Converting through decimal lets one comparison serve both the int? counts and
                // the decimal? sums.
                if (recordCount != null && (decimal)Convert.ChangeType(recordCount, typeof(decimal)) != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
