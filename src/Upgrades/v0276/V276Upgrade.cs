/*
 * Makes sure CompanyDefaultAccount has rows for account indexes 40, 41 and 42 without touching
 * rows that already exist. Each of the three data tasks selects rows with its index and inserts a
 * new row only when none come back. For example, a database that already holds index 41 gains only
 * rows for 40 and 42. New rows get a fresh GUID key, a null AccountId, IsAutoGenerateCostOfSales
 * set to false and the current UTC time as LastModified.
 */
using System;
using FluentMigrator;
using FluentMigrator.Builders.Insert;
using FluentMigrator.Builders.Select;
using FluentMigrator.Expressions;
using System.Linq;
using FluentMigrator.Infrastructure;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0276
{
    [Migration(276)]
    public class V276Upgrade : VersionUpgrade
    {
        public const int AccountIndexEquityOwnersIncome = 40;
        public const int AccountIndexEquityOwnersExpenses = 41;
        public const int AccountIndexBankCashOnHand = 42;
        
        public const string TableNameCompanyDefaultAccount = "CompanyDefaultAccount";
        public const string ColumnNameAccountIndex = "AccountIndex";

        protected override void AddNewSchema()
        {
            // No Schema changes needed
        }

        protected override void AlterData()
        {
            // The three tasks touch different index values and each checks before inserting, so a
            // repeated run adds nothing already present.
            Task.Add(InsertIfNotExistsEquityOwnersIncome);
            Task.Add(InsertIfNotExistsEquityOwnersExpenses);
            Task.Add(InsertIfNotExistsBankCashOnHand);
        }
        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private static void InsertIfNotExistsEquityOwnersIncome(IMigrationProcessor processor)
        {
            if (!AccountIndexExists(processor, AccountIndexEquityOwnersIncome))
            {
                InsertIndexRow(processor, AccountIndexEquityOwnersIncome);
            }
        }

        private static void InsertIfNotExistsEquityOwnersExpenses(IMigrationProcessor processor)
        {
            if (!AccountIndexExists(processor, AccountIndexEquityOwnersExpenses))
            {
                InsertIndexRow(processor, AccountIndexEquityOwnersExpenses);
            }
        }

        private static void InsertIfNotExistsBankCashOnHand(IMigrationProcessor processor)
        {
            if (!AccountIndexExists(processor, AccountIndexBankCashOnHand))
            {
                InsertIndexRow(processor, AccountIndexBankCashOnHand);
            }
        }

        /// <summary>
        /// The anonymous object's property name, AccountIndex, becomes the filter column, so this
        /// tests AccountIndex = indexValue. Any() returns true as soon as a single result exists.
        /// </summary>
        private static bool AccountIndexExists(IMigrationProcessor processor, int indexValue)
        {
            SelectDataExpression selectIndexExpression =
                new SelectDataExpressionBuilder()
                    .Column(ColumnNameAccountIndex)
                    .From(TableNameCompanyDefaultAccount)
                    .Where(new { AccountIndex = indexValue });

            return processor.Process(selectIndexExpression).Any();
        }

        /// <summary>
        /// Inserts exactly one row for the given index. Duplicate prevention depends entirely on
        /// the caller checking AccountIndexExists first.
        /// </summary>
        private static void InsertIndexRow(IMigrationProcessor processor, int indexValue)
        {
            //Counting on DefaultAccountId column to be a GUID as it should be going forward.
            var insertDataExpression =
                new InsertDataExpressionBuilder()
                    .IntoTable(TableNameCompanyDefaultAccount)
                    .Row(new
                    {
                        DefaultAccountId = Guid.NewGuid(),
                        AccountIndex = indexValue,
                        AccountId = (int?) null,
                        IsAutoGenerateCostOfSales = false,
                        LastModified = DateTime.UtcNow
                    }).Expression;
            processor.Process(insertDataExpression);
        }
    }
}
