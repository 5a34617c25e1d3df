/*
 * Resets PayrollCategory StpCategory values that do not fit the row's Type. AlterData registers
 * RemapStpCategories, which reads each row's record id, Type and StpCategory and picks an allowed
 * list by Type. It calls ResetStpCategory for each row that fails IsValidMapping. Each reset is a
 * separate update keyed on the record id, so rows that pass are never written, and the schema
 * steps are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using FluentMigrator.Builders.Select;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0151
{
    [Migration(151)]
    public class V151Upgrade : VersionUpgrade
    {
        /// <summary>
        /// These are the integers stored in the StpCategory column. A stored number with no named
        /// member still casts, but it matches no list, so it is reset.
        /// </summary>
        private enum StpCategory
        {
            NotReportable = 0,
            GrossPayments = 1,
            PaygWithholding = 2,
            ExemptForeignIncome = 3,
            CdepPayments = 4,
            AllowanceCar = 5,
            AllowanceTransport = 6,
            AllowanceTravel = 7,
            AllowanceMeals = 8,
            AllowanceLaundry = 9,
            AllowanceOther = 10,
            DeductionUnionProfAssocFees = 11,
            DeductionWorkPlaceGiving = 12,
            LumpSumPaymentATermination = 18,
            LumpSumPaymentARedundancy = 19,
            LumpSumPaymentB = 20,
            LumpSumPaymentD = 21,
            LumpSumPaymentE = 22,
            SuperGuarantee = 23,
            ReportableEmployerSuperContributions = 25
        }

        /// <summary>
        /// Values stored in PayrollCategory.Type; only these seven are handled by name in the
        /// switch.
        /// </summary>
        private const int SalaryWage = 2;
        private const int Deduction = 3;
        private const int WagesGroup = 6;
        private const int Tax = 7;
        private const int SuperDeductionBeforeTax = 8;
        private const int SuperExpense = 10;
        private const int HourlyGroupWage = 11;

        /// <summary>
        /// NotReportable appears in every allowed list, so a row already at 0 is kept for every
        /// listed Type except Tax.
        /// </summary>
        private static readonly List<StpCategory> StpDeductions = new List<StpCategory>()
        {
            StpCategory.NotReportable,
            StpCategory.DeductionUnionProfAssocFees,
            StpCategory.DeductionWorkPlaceGiving
        };
        
        private static readonly List<StpCategory> StpWages = new List<StpCategory>()
        {
            StpCategory.NotReportable,
            StpCategory.GrossPayments,
            StpCategory.ExemptForeignIncome,
            StpCategory.CdepPayments,
            StpCategory.AllowanceCar,
            StpCategory.AllowanceTransport,
            StpCategory.AllowanceTravel,
            StpCategory.AllowanceMeals,
            StpCategory.AllowanceLaundry,
            StpCategory.AllowanceOther,
            StpCategory.LumpSumPaymentATermination,
            StpCategory.LumpSumPaymentARedundancy,
            StpCategory.LumpSumPaymentB,
            StpCategory.LumpSumPaymentD,
            StpCategory.LumpSumPaymentE
        };
        
        private static readonly List<StpCategory> StpSuperExpenses = new List<StpCategory>()
        {
            StpCategory.NotReportable,
            StpCategory.SuperGuarantee
        };
        
        private static readonly List<StpCategory> StpSuperSalarySacrifice = new List<StpCategory>()
        {
            StpCategory.NotReportable,
            StpCategory.ReportableEmployerSuperContributions
        };

        private const string PayrollCategoryTable = "PayrollCategory";
        private const string TypeColumn = "Type";
        private const string StpCategoryColumn = "StpCategory";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            Task.Add(RemapStpCategories);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private static void RemapStpCategories(IMigrationProcessor processor)
        {
            // The Where object has no properties, so it names no column to filter on.
            var expr = new SelectDataExpressionBuilder()
                .Column(RecordId_Column)
                .Column(TypeColumn)
                .Column(StpCategoryColumn)
                .From(PayrollCategoryTable)
                .Where(new { });

            // The rows are copied to a list before the loop, so the per-row updates run only after
            // the read has finished.
            var payrollData = processor.Process(expr).ToList();

            if (!payrollData.Any())
            {
                return;
            }

           payrollData.ForEach(payCategory =>
           {
               // Rows are dynamic: Type and StpCategory are cast from their column values, and
               // RecordID below is read under that exact casing.
               var type = (int)payCategory.Type;
               var stpCategory = (StpCategory)payCategory.StpCategory;
               var isRemapValid = true;
               var newStpCategory = StpCategory.NotReportable;
               
               // newStpCategory stays NotReportable unless Type is Tax. For example, Type 3 with
               // StpCategory 1 is not in StpDeductions, so it becomes 0. Type 2 with StpCategory 1
               // is in StpWages and is left untouched. Type 8 with StpCategory 23 is not in
               // StpSuperSalarySacrifice, so it becomes 0.
               switch (type)
               {
                   // Tax rows are always rewritten to PaygWithholding (2), whatever they held,
                   // including rows already at 2.
                   case Tax:
                       newStpCategory = StpCategory.PaygWithholding;
                       isRemapValid = false;
                       break;
                   case SalaryWage:
                   case WagesGroup:
                   case HourlyGroupWage:
                       isRemapValid = IsValidMapping(stpCategory, StpWages);
                       break;
                   case Deduction:
                       isRemapValid = IsValidMapping(stpCategory, StpDeductions);
                       break;
                   case SuperExpense:
                       isRemapValid = IsValidMapping(stpCategory, StpSuperExpenses);
                       break;
                   case SuperDeductionBeforeTax:
                       isRemapValid = IsValidMapping(stpCategory, StpSuperSalarySacrifice);
                       break;
                   // Any Type not named above, such as 4, is reset to NotReportable whatever its
                   // StpCategory.
                   default:
                       isRemapValid = false;
                       break;
               }

               if (!isRemapValid)
               {
                   var recId = (int) payCategory.RecordID;
                   ResetStpCategory(processor, recId, newStpCategory);
               }
            });
        }

        /// <summary>
        /// Writes one StpCategory value, as its integer, to the single PayrollCategory row whose
        /// record id matches recId.
        /// </summary>
        private static void ResetStpCategory(IMigrationProcessor processor, int recId, StpCategory stpCategory)
        {
            var set = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>(StpCategoryColumn, (int) stpCategory)
            };
            
            var where = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>(RecordId_Column, recId)
            };

            var expr = new FluentMigrator.Expressions.UpdateDataExpression
            {
                TableName = PayrollCategoryTable,
                Set = set,
                Where = where
            };

            processor.Process(expr);
        }

        private static bool IsValidMapping(StpCategory stpCategory, List<StpCategory> acceptableStpCategories)
        {
            return acceptableStpCategories.Contains(stpCategory);
        }
    }
}
