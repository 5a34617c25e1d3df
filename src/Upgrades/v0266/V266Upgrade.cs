/*
 * Sets PrintOnPayAdvice to NULL for eight named system payroll categories of type 2. The only work
 * is a single UPDATE run as a data task through the migration processor.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0266
{
    [Migration(266)]
    public class V266Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Matches on exact Description text plus IsSystem = 1, so a renamed or non-system category
        /// is left unchanged.
        /// </summary>
        private const string UpdatePrintOnPayAdviceOfFinalPayrollCategoriesToNull =
            @"UPDATE PayrollCategory SET PrintOnPayAdvice = NULL WHERE IsSystem = 1 AND [Type] = 2 " +
            @" AND Description IN (" +
            @"'FP: Unused AL - A (R)', 'FP: AL Loading Lump Sum A (R)'," +
            @"'FP: Unused AL - ULT','FP: AL Loading - ULT'," +
            @"'FP: Unused LSL - Lump Sum B','FP: Unused LSL - Lump Sum A (R)','FP: Unused LSL - Lump Sum A (T)','FP: Unused LSL - ULT'" +
            @")";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            Task.Add(UpdatePrintOnPayAdvice);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private static void UpdatePrintOnPayAdvice(IMigrationProcessor processor)
        {
            processor.ExecuteNonQuery(UpdatePrintOnPayAdviceOfFinalPayrollCategoriesToNull);
        }
    }
}
