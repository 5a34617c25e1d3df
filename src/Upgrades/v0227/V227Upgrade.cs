/*
 * Migration 227 queues one data step, AddStpPhase2, that may add the StpPhase2 company property
 * and then moves payroll categories to new stp2Category codes. The step reads three values before
 * any write, and those reads decide whether the property row is inserted. The five category
 * updates run after that, whatever the reads returned.
 */
using System;
using System.Linq;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0227
{
    [Migration(227)]
    public class V227Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Adds the property with Type 4 and ValueBool 1, meaning it is switched on.
        /// </summary>
        private static string InsertStpPhase2PropertyQuery = @"INSERT INTO CompanyProperty ([Name], [Type], [ValueBool]) values ('StpPhase2', 4, 1)";
        private static string UpdateStpPhase2PropertyQuery = @"UPDATE CompanyProperty SET [ValueBool] = 1, [Type] = 4 Where [Name]='StpPhase2'";
        /// <summary>
        /// Each update below matches only rows that still hold an old code (25 or 40). It writes
        /// only 1000, 42 or 41, so no update creates input for another. Their order does not
        /// matter, and a second run changes nothing.
        /// </summary>
        private const string StpPhase2SuperRescNotReportable = "Update PayrollCategory set stp2Category=1000 where [Type]=9 and contributionBasis=0 and stp2Category=25";
        private const string StpPhase2RescToSuperGuarantee = "update PayrollCategory set stp2Category=42 where [Type]=10 and contributionBasis=0 and stp2Category=25";
        private const string StpPhase2SsToSsResc = "update PayrollCategory set stp2Category=41 where [Type]=8 and contributionBasis=0 and stp2Category=40";
        private const string StpPhase2SsToNotReportable = "update PayrollCategory set stp2Category=1000 where [Type]=9 and contributionBasis=1 and stp2Category=40";
        private const string StpPhase2RescToNotReportable = "update PayrollCategory set stp2Category = 1000 where [Type] = 9 and contributionBasis = 1 and stp2Category = 25";

        private static void AddStpPhase2(IMigrationProcessor processor)
        {
            var countSSTo41 = processor.ExecuteQuery<int>("SELECT count(*) FROM PayrollCategory where [StpCategory] = 22 and [Stp2Category] = 0")
                .FirstOrDefault();
            // FirstOrDefault gives false when CompanyPreferences has no row, so that case counts
            // as not registered.
            var isStpRegistered = processor.ExecuteQuery<bool>("Select IsStpRegistered from CompanyPreferences").FirstOrDefault();
            var isStpPhase2PropertyPresent = processor.ExecuteQuery<int>("SELECT count(*) FROM CompanyProperty where Name='StpPhase2'").FirstOrDefault();

            // The property is inserted only when all three checks hold. For example, a registered
            // company, a category with StpCategory 22 and Stp2Category 0, or an existing StpPhase2
            // row each skips the insert.
            var isRecordInsertionRequired = !isStpRegistered && countSSTo41 == 0 && isStpPhase2PropertyPresent == 0;
            if (isRecordInsertionRequired)
            {
                processor.ExecuteNonQuery(InsertStpPhase2PropertyQuery);
            }

            processor.ExecuteNonQuery(StpPhase2SuperRescNotReportable);
            processor.ExecuteNonQuery(StpPhase2RescToSuperGuarantee);
            processor.ExecuteNonQuery(StpPhase2SsToSsResc);
            processor.ExecuteNonQuery(StpPhase2SsToNotReportable);
            processor.ExecuteNonQuery(StpPhase2RescToNotReportable);
        }

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            // Hands AddStpPhase2 to Task, which calls it with the migration processor.
            Task.Add(AddStpPhase2);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
