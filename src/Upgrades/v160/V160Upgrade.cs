namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v160
{
    using System.Collections.Generic;
    using System.Linq;
    using FluentMigrator;
    using FluentMigrator.Expressions;

    /// <summary>
    /// Upgrade to v0160.<br />
    /// Insert EtpReason column into EmployeePaymentTemplate table. <br />
    /// Only relevant for STP Phase 2 (ATO logging 1 January 2026), for Labour Hire.<br />
    /// Reset Superannuation Expense categories on Superannuation Guarantee contribution basis to STP category SuperGuarantee, and those on Redundancy contribution basis to Not Reportable. <br />
    /// </summary>
    [Migration(160)]
    public class V160Upgrade : VersionUpgrade
    {
        public const string Table_EmployeePaymentTemplate = "EmployeePaymentTemplate";
        public const string Column_EtpReason = "EtpReason";

        /// <summary>
        /// Only PayrollCategory rows of this Type are read or changed.
        /// </summary>
        private const int SuperannuationExpensePayrollCategoryType = 10;
        /// <summary>
        /// ContributionBasis values: 2 maps to Not Reportable and 3 to SuperGuarantee. Any other
        /// basis is left unchanged.
        /// </summary>
        private const int RedundancyContributionBasis = 2;
        private const int SuperannuationGuaranteeContributionBasis = 3;
        private const string PayrollCategoryTable = "PayrollCategory";
        private const string TypeColumn = "Type";
        private const string ContributionBasisColumn = "ContributionBasis";
        private const string StpCategoryColumn = "StpCategory";

        private enum StpCategory
        {
            /// <summary>
            /// Written as integers: 23 for SuperGuarantee and 1000 for Not Reportable.
            /// </summary>
            SuperGuarantee = 23,
            NotReportable = 1000,
        }

        protected override void AddNewSchema()
        {
            // Nullable, so existing EmployeePaymentTemplate rows need no value.
            this.Alter.Table(Table_EmployeePaymentTemplate)
                .AddColumn(Column_EtpReason).AsInt32().Nullable();
        }

        protected override void AlterData()
        {
            // Runs as a task because the new StpCategory depends on each row's ContributionBasis
            // read at upgrade time.
            this.Task.Add(RemapStpCategories);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        /// <summary>
        /// Remap the 2026 Superannuation Expense categories to SuperGuarantee.
        /// This should only affect 2026 databases and superannuation expense categories.
        /// </summary>
        private static void RemapStpCategories(FluentMigrator.IMigrationProcessor processor)
        {
            // Data to work with from PayrollCategory table
            var selectSuperExpenseCategories = new FluentMigrator.Builders.Select.SelectDataExpressionBuilder()
                .Column(RecordId_Column)
                .Column(TypeColumn)
                .Column(ContributionBasisColumn)
                .Column(StpCategoryColumn)
                .From(PayrollCategoryTable)
                .Where(new { Type = SuperannuationExpensePayrollCategoryType });
            // Materialised so every row is read before updates start.
            var superExpenseCategories = processor.Process(selectSuperExpenseCategories).ToList();

            // Nothing to do, bail.
            if (!superExpenseCategories.Any())
            {
                // No Type 10 rows exist, so no update is issued.
                return;
            }

            // Handle all matching records. These could be (very customer specific DB) e.g.:
            // Custom Super (after tax) v9 -> Super (pre tax) Expense v10 (Seeded STPCategory: v0, Not Reportable) with SuperGuarantee contribution basis
            // to
            // Custom Super (after tax) v9 -> Super (pre tax) Expense v10 with STPCategory: v23, SuperGuarantee and SuperGuarantee contribution basis (Unchanged)
            superExpenseCategories.ForEach(
                payCategory =>
                {
                    // The query already filters on Type 10, so the Type test always holds here.
                    // The cast throws if Type is null.
                    int recType = (int)payCategory.Type;
                    // ContributionBasis may be null. A null basis matches neither branch and the
                    // row keeps its StpCategory.
                    int? contribBasis = (int?)payCategory.ContributionBasis;

                    // Rows on a SuperGuarantee basis (3) get StpCategory 23 whatever their current
                    // value, so a rerun gives the same result.
                    if (recType == SuperannuationExpensePayrollCategoryType
                        && contribBasis == SuperannuationGuaranteeContributionBasis)
                    {
                        int recordId = payCategory.RecordID;
                        StpCategory stp = StpCategory.SuperGuarantee;
                        ResetStpCategory(processor, recordId, stp);
                    }
                    else if (recType == SuperannuationExpensePayrollCategoryType
                             && contribBasis == RedundancyContributionBasis)
                    {
                        /* Reset Super (pre tax) Expense categories that are on contribution basis 'Redundancy' to Not Reportable.
                        */
                        int recordId = payCategory.RecordID;
                        // Rows on a Redundancy basis (2) get StpCategory 1000.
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
            // Sets only StpCategory on the single row with this RecordID, so one UPDATE is issued
            // per changed row.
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
