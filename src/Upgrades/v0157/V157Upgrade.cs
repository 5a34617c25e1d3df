namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0157
{
    using System.Collections.Generic;
    using System.Linq;
    using FluentMigrator;
    using FluentMigrator.Expressions;

    /// <summary>
    /// Upgrade to v0157.<br />
    /// This release is for STP Phase 3 (ATO logging 2026). <br />
    /// Change Superannuation (Pre-Tax) to Superannuation Deduction (After Tax). <br />
    /// </summary>
    [Migration(157)]
    public class V157Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Superannuation (Pre-Tax) in deprecated STP category v0, 1000.
        /// </summary>
        private const int OldNotReportableStpCategoryType = 0;

        /// <summary>
        /// PayrollCategory Type value whose rows still carry the deprecated StpCategory 0 and get
        /// reset here.
        /// </summary>
        private const int SuperannuationDeductionAfterTaxPayrollCategory = 9;
        private const string PayrollCategoryTable = "PayrollCategory";
        private const string TypeColumn = "Type";
        private const string StpCategoryColumn = "StpCategory";

        private enum StpCategory
        {
            /// <summary>
            /// Written as the integer 1000, the Not Reportable STP category value.
            /// </summary>
            NotReportable = 1000,
        }

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            // Runs as a task against the processor because the new values depend on rows read at
            // upgrade time.
            this.Task.Add(RemapStpCategories);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        /// <summary>
        /// Remap the deprecated v0 and reset to Not Reportable (or SuperannuationContribution in some cases).
        /// This should only affect 2026 databases.
        /// Superannuation Deduction (After Tax) does not have a new STP category in this release, and hence Not Reportable.
        /// </summary>
        private static void RemapStpCategories(FluentMigrator.IMigrationProcessor processor)
        {
            // Data to work with from PayrollCategory table
            var selectOldCategories = new FluentMigrator.Builders.Select.SelectDataExpressionBuilder()
                .Column(RecordId_Column)
                .Column(TypeColumn)
                .Column(StpCategoryColumn)
                .From(PayrollCategoryTable)
                .Where(new { StpCategory = OldNotReportableStpCategoryType });
            // The rows are materialised into a list before any update is issued.
            var oldCategories = processor.Process(selectOldCategories).ToList();

            // Nothing to do, bail.
            if (!oldCategories.Any())
            {
                // No row has StpCategory 0, so there is nothing to remap and no update is issued.
                return;
            }

            // Handle all matching records. These could be (very customer specific DB) e.g.:
            // Custom Super v0 -> Superannuation Contribution v0 (i.e.Not Reportable), while still v0 with its seeded RecordId
            oldCategories.ForEach(
                payCategory =>
                {
                    // The casts throw if Type or StpCategory is null. The query only returns rows
                    // with StpCategory 0, so the StpCategory test always holds and only Type
                    // narrows the set.
                    int recType = (int)payCategory.Type;
                    int recStp = (int)payCategory.StpCategory;

                    // Is a seeded category matched to the old category?
                    if (recType == SuperannuationDeductionAfterTaxPayrollCategory
                        && recStp == OldNotReportableStpCategoryType)
                    {
                        // Reset STPCategory to Not Reportable
                        int recordId = payCategory.RecordID;
                        // Only Type 9 rows change. Other types with StpCategory 0 keep it.
                        StpCategory stp = StpCategory.NotReportable;
                        ResetStpCategory(processor, recordId, stp);
                    }
                });
        }

        /// <summary>
        /// Change the StpCategory of a pay category in the database.
        /// </summary>
        /// <param name="processor">Db processor</param>
        /// <param name="recId">Db record Id</param>
        /// <param name="stpCategory">STP Category</param>
        private static void ResetStpCategory(FluentMigrator.IMigrationProcessor processor, int recId, StpCategory stpCategory)
        {
            // Each call updates only StpCategory on the single row matching RecordID, so one
            // UPDATE is issued per remapped row.
            var tableSet = new List<KeyValuePair<string, object>>
                               {
                                   new KeyValuePair<string, object>(StpCategoryColumn, (int)stpCategory),
                               };
            var tableWhere = new List<KeyValuePair<string, object>>
                                 {
                                     new KeyValuePair<string, object>(RecordId_Column, recId),
                                 };
            var newCategory = new UpdateDataExpression
            {
                TableName = PayrollCategoryTable,
                Set = tableSet,
                Where = tableWhere
            };
            processor.Process(newCategory);
        }
    }
}
