namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0193
{
    using FluentMigrator;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The version 193 upgrade.
    /// </summary>
    [Migration(193)]
    public class V193Upgrade : VersionUpgrade
    {
        /// <summary>
        /// This contant holds the Account Register Table name added in the DB
        /// </summary>
        public const string AccountRegisterTable = "AccountRegister";

        /// <summary>
        /// This contant holds the Unit Count column name
        /// </summary>
        public const string UnitCountColumn = "UnitCount";

        /// <summary>
        /// The Year column.
        /// </summary>
        public const string YearColumn = "Year";

        /// <summary>
        /// The Month column.
        /// </summary>
        public const string MonthColumn = "Month";

        /// <summary>
        /// The AccountId column.
        /// </summary>
        public const string AccountIdColumn = "AccountId";

        /// <summary>
        /// The MaxValue column.
        /// </summary>
        public const string MaxValueColumn = "MaxValue";

        /// <summary>
        /// The Prefix column.
        /// </summary>
        public const string PrefixColumn = "Prefix";

        /// <summary>
        /// The table which stores the identifier sequences.
        /// </summary>
        public const string IdentifierSequenceTable = "IdentifierSequence";

        /// <summary>
        /// The maximum value for identifiers without prefix.
        /// </summary>
        public const long MaxValueNoPrefix = 9999999999999L;

        /// <summary>
        /// The maximum value for identifiers with prefix.
        /// </summary>
        public const long MaxValueWithPrefix = 99999999999L;

        /// <summary>
        /// Used to get the unit count to work out the new values to populate to the Account Register table.
        /// </summary>
        public const string UnitCountQuery = @"Select AccountRecordId as AccountId, DatePart(year,jt.DateOccurred) as Year, DatePart(month,jt.DateOccurred) as Month ,sum(UnitCount) AS UnitCount
                                                From JournalTransaction jt
                                                join JournalLine jl on jt.RecordID = jl.JournalTransactionRecordId
                                                where UnitCount is not null
                                                Group by AccountRecordId, DatePart(year,jt.DateOccurred),  DatePart(month,jt.DateOccurred);";

        /// <summary>
        /// Used to get the account id and its parent id.
        /// </summary>
        public const string AccountsQuery = "Select RecordID as AccountId, ParentPtr as ParentAccountId From Account";

        /// <summary>
        /// Filled on first use and reused for every journal row, so the Account query runs once per
        /// upgrade instance. Parent changes made later in the same run are not seen.
        /// </summary>
        private Dictionary<int, int?> _accountParentIdDictionary;

        /// <summary>
        /// Use this to add new tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // decimal(19, 6) allows 13 integer digits and 6 fractional digits. The column is
            // nullable because existing register rows have no count until CalculateUnitCount fills
            // them.
            Alter.Table(AccountRegisterTable)
                .AddColumn(UnitCountColumn).AsDecimal(19, 6).Nullable();
        }

        /// <summary>
        /// Use this to update data.
        /// </summary>
        protected override void AlterData()
        {
            // CalculateUnitCount writes into the UnitCount column that AddNewSchema adds.
            Task.Add(CalculateUnitCount);
            // Sequences with an empty prefix get a 13-digit ceiling and those with a prefix get 11
            // digits. A NULL Prefix matches neither statement, so those rows keep their old
            // MaxValue.
            Execute.Sql("Update IdentifierSequence set MaxValue = " + MaxValueNoPrefix + " where Prefix = ''");
            Execute.Sql("Update IdentifierSequence set MaxValue = " + MaxValueWithPrefix + " where Prefix != ''");
        }

        /// <summary>
        /// Use this to set constraints (indexes, foreign keys) for new tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        /// <summary>
        /// Use this to drop old tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }

        /// <summary>
        /// This only updates AccountRegister rows that already exist for the account, year and
        /// month. A total with no matching register row is not inserted anywhere.
        /// </summary>
        private void CalculateUnitCount(IMigrationProcessor processor)
        {
            foreach (var accountRegisterRow in PrepareAccountRegister(processor))
            {
                var set = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>(UnitCountColumn, accountRegisterRow.UnitCount)
                };

                var where = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>(AccountIdColumn, accountRegisterRow.AccountId),
                    new KeyValuePair<string, object>(YearColumn, accountRegisterRow.Year),
                    new KeyValuePair<string, object>(MonthColumn, accountRegisterRow.Month)
                };

                var updateDataExpression = new FluentMigrator.Expressions.UpdateDataExpression()
                {
                    TableName = AccountRegisterTable,
                    Set = set,
                    Where = where
                };

                processor.Process(updateDataExpression);
            }
        }

        /// <summary>
        /// Every journal total is credited to its account and to each ancestor, and then summed per
        /// key. For example, with 5→2→1 and month totals of 10 on account 5 and 4 on account 2, the
        /// results are 5=10, 2=14 and 1=14.
        /// </summary>
        private List<AccountRegister> PrepareAccountRegister(IMigrationProcessor processor)
        {
            var dataSet = processor.Read(UnitCountQuery);
            if (dataSet.Tables.Count == 0)
            {
                return null;
            }

            var smallestAccountRegisterData = new List<AccountRegister>();
            foreach (System.Data.DataRow accountRegisterRow in dataSet.Tables[0].Rows)
            {
                // The casts unbox values, so the query must return exactly int for AccountId, Year
                // and Month and decimal for UnitCount. A different SQL type throws here.
                var accountIdChain = GetAccountIdChainToTopParent(processor, (int)accountRegisterRow[AccountIdColumn]);

                smallestAccountRegisterData.AddRange(accountIdChain.Select(a => new AccountRegister
                {
                    AccountId = a,
                    Year = (int)accountRegisterRow[YearColumn],
                    Month = (int)accountRegisterRow[MonthColumn],
                    UnitCount = (decimal)accountRegisterRow[UnitCountColumn]
                }));
            }

            // combine all the values together
            var finalAccountRegisterList = smallestAccountRegisterData
                .GroupBy(a => new { a.AccountId, a.Year, a.Month })
                .Select(a => new AccountRegister
                {
                    AccountId = a.Key.AccountId,
                    Year = a.Key.Year,
                    Month = a.Key.Month,
                    UnitCount = a.Sum(g => g.UnitCount)
                })
                .ToList();

            return finalAccountRegisterList;
        }

        /// <summary>
        /// The returned list always starts with the child itself, so an account with no parent
        /// yields a one-element list.
        /// </summary>
        private List<int> GetAccountIdChainToTopParent(IMigrationProcessor processor, int childAccountId)
        {
            var accountIdChainToTopParent = new List<int> { childAccountId };
            var accountParentDictionary = GetAccountParentDictionary(processor);

            // The loop follows parent links until an account whose ParentAccountId is null. Every
            // account on the path must be present in the dictionary.
            while (accountParentDictionary[childAccountId].HasValue)
            {
                accountIdChainToTopParent.Add(accountParentDictionary[childAccountId].Value);
                childAccountId = accountParentDictionary[childAccountId].Value;
            }

            return accountIdChainToTopParent;
        }

        private Dictionary<int, int?> GetAccountParentDictionary(IMigrationProcessor processor)
        {
            if (_accountParentIdDictionary == null)
            {
                _accountParentIdDictionary = processor.ExecuteQuery<AccountIdLink>(AccountsQuery)
                    .ToDictionary(k => k.AccountId, e => e.ParentAccountId);
            }

            return _accountParentIdDictionary;
        }
    }

    /// <summary>
    /// One row per account, year and month, which is the same key used in the update's WHERE
    /// clause.
    /// </summary>
    internal class AccountRegister
    {
        public int AccountId { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public decimal UnitCount { get; set; }
    }

    internal class AccountIdLink
    {
        public int AccountId { get; set; }

        public int? ParentAccountId { get; set; }
    }
}
