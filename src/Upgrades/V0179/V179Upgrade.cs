/*
 * Creates three new tables, CategoryBalance, CategoryCache and CategoryRegister, for the existing
 * Account and Category tables, as migration version 179. The work is split across four overrides
 * of VersionUpgrade. AddNewSchema builds the tables and their indexes, ApplyConstraints adds the
 * foreign keys, and AlterData and DropObsoleteSchema are empty. Every table, column, index and key
 * name comes from the string constants, so a column is spelled the same where it is created,
 * indexed and referenced. No data is copied or computed, so the new tables start with no rows.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0179
{
    /// <summary>
    /// FluentMigrator orders migrations by this number and records it once applied, so changing it
    /// would make an upgraded database treat the migration as new.
    /// </summary>
    [Migration(179)]
    public class V179Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Account and Category are not created here; they are only the targets of the foreign
        /// keys, so they must already exist with a RecordID column.
        /// </summary>
        public const string AccountTable = "Account";
        public const string CategoryTable = "Category";
        public const string CategoryBalanceTable = "CategoryBalance";
        public const string CategoryCacheTable = "CategoryCache";
        public const string CategoryRegisterTable = "CategoryRegister";
        /// <summary>
        /// RecordID is the referenced key column on Account and Category, while AccountId and
        /// CategoryId are the referencing columns on the new tables.
        /// </summary>
        public const string RecordIdColumn = "RecordID";
        public const string AccountIdColumn = "AccountId";
        public const string CategoryIdColumn = "CategoryId";
        public const string UidColumn = "UID";
        public const string CurrentBalanceColumn = "CurrentBalance";
        public const string OpeningBalanceColumn = "OpeningBalance";
        public const string CostColumn = "Cost";
        /// <summary>
        /// Each money measure comes as a pair, a plain column and a 13Period column, and
        /// CategoryCache and CategoryRegister carry the same twelve columns with identical types
        /// and defaults.
        /// </summary>
        public const string Cost13PeriodColumn = "Cost13Period";
        public const string ExpenseColumn = "Expense";
        public const string Expense13PeriodColumn = "Expense13Period";
        public const string IncomeColumn = "Income";
        public const string Income13PeriodColumn = "Income13Period";
        public const string AssetColumn = "Asset";
        public const string Asset13PeriodColumn = "Asset13Period";
        public const string LiabilityColumn = "Liability";
        public const string Liability13PeriodColumn = "Liability13Period";
        public const string EquityColumn = "Equity";
        public const string Equity13PeriodColumn = "Equity13Period";
        public const string LastModifiedColumn = "LastModified";
        public const string MonthColumn = "Month";
        public const string YearColumn = "Year";

        /// <summary>
        /// The IX_ prefix marks plain indexes and UQ_ marks the one unique index, on the register's
        /// UID.
        /// </summary>
        public const string CategoryBalanceCategoryIdAccountIdIndex = "IX_CategoryBalance_CategoryId_AccountId";
        public const string CategoryBalanceChangeCtrIndex = "IX_CategoryBalance_ChangeCtr";
        public const string CategoryCacheCategoryIdIndex = "IX_CategoryCache_CategoryId";
        public const string CategoryRegisterAccountIdIndex = "IX_CategoryRegister_AccountId";
        public const string CategoryRegisterCategoryIdIndex = "IX_CategoryRegister_CategoryId";
        public const string CategoryRegisterLastModifiedIndex = "IX_CategoryRegister_LastModified";
        public const string CategoryRegisterUidIndex = "UQ_CategoryRegister_UID";

        /// <summary>
        /// Foreign key names follow FK_&lt;child&gt;_&lt;parent&gt;, and each is created in
        /// ApplyConstraints rather than with its table.
        /// </summary>
        public const string CategoryBalanceAccountForeignKey = "FK_CategoryBalance_Account";
        public const string CategoryBalanceCategoryForeignKey = "FK_CategoryBalance_Category";
        public const string CategoryCacheCategoryForeignKey = "FK_CategoryCache_Category";
        public const string CategoryRegisterAccountForeignKey = "FK_CategoryRegister_Account";
        public const string CategoryRegisterCategoryForeignKey = "FK_CategoryRegister_Category";

        /// <summary>
        /// NoOptimization tells the JIT not to optimize this method, and the same attribute is on
        /// all four overrides.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // Beyond what WithCommonColumns adds, each balance row holds an account id, a category
            // id and two amounts. Both ids are required and have no default, so every insert must
            // supply them. Decimal(19, 6) keeps six places after the point and thirteen before it,
            // so 1234.5 is stored as 1234.500000 and the largest value is 9999999999999.999999.
            Create.Table(CategoryBalanceTable)
                      .WithCommonColumns()
                      .WithColumn(AccountIdColumn)
                            .AsInt32().NotNullable()
                      .WithColumn(CategoryIdColumn)
                           .AsInt32()
                           .NotNullable()
                      .WithColumn(CurrentBalanceColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(OpeningBalanceColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m);

            // The cache is keyed by category alone and has no AccountId. Its twelve amounts
            // default to zero, so a row inserted with only CategoryId starts with every measure at
            // 0.000000.
            Create.Table(CategoryCacheTable)
                      .WithCommonColumns()
                      .WithColumn(CategoryIdColumn)
                           .AsInt32()
                           .NotNullable()
                      .WithColumn(CostColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Cost13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(ExpenseColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Expense13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(IncomeColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Income13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(AssetColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Asset13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(LiabilityColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Liability13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(EquityColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Equity13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m);

            // The register repeats the cache's twelve amounts but adds an account, a UID, a
            // modification time and a Month and Year. Month and Year are required and have no
            // default, so each insert must give them.
            Create.Table(CategoryRegisterTable)
                      .WithCommonColumns()
                      .WithColumn(UidColumn)
                           .AsGuid().Nullable().WithDefaultValue(SystemMethods.NewGuid)
                      .WithColumn(AccountIdColumn)
                           .AsInt32()
                           .NotNullable()
                      .WithColumn(CategoryIdColumn)
                           .AsInt32()
                           .NotNullable()
                      .WithColumn(CostColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Cost13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(ExpenseColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Expense13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(IncomeColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Income13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(AssetColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Asset13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(LiabilityColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Liability13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(EquityColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(Equity13PeriodColumn)
                           .AsDecimal(19, 6)
                           .NotNullable()
                           .WithDefaultValue(0.0m)
                      .WithColumn(LastModifiedColumn)
                           .AsDateTime()
                           .NotNullable()
                           .WithDefaultValue(SystemMethods.CurrentDateTime)
                      .WithColumn(MonthColumn)
                           .AsInt32()
                           .NotNullable()
                      .WithColumn(YearColumn)
                           .AsInt32()
                           .NotNullable();

            // CategoryId comes first in this composite index, so it can serve lookups by
            // CategoryId alone or by CategoryId and AccountId together, but not by AccountId
            // alone. It is not unique, so the schema allows more than one balance row for the same
            // category and account.
            Create
                .Index(CategoryBalanceCategoryIdAccountIdIndex).OnTable(CategoryBalanceTable)
                    .OnColumn(CategoryIdColumn).Ascending()
                    .OnColumn(AccountIdColumn).Ascending();

            // ChangeCtr_Column is not among the columns added to CategoryBalance above, so this
            // index relies on WithCommonColumns having created it. It is sorted descending, so the
            // highest counter values come first.
            Create
                .Index(CategoryBalanceChangeCtrIndex).OnTable(CategoryBalanceTable)
                    .OnColumn(ChangeCtr_Column).Descending();

            // This index is not unique either, so nothing in the schema limits the cache to one
            // row per category.
            Create
                .Index(CategoryCacheCategoryIdIndex).OnTable(CategoryCacheTable)
                    .OnColumn(CategoryIdColumn).Ascending();

            Create
                .Index(CategoryRegisterAccountIdIndex).OnTable(CategoryRegisterTable)
                    .OnColumn(AccountIdColumn).Ascending();

            Create
                .Index(CategoryRegisterCategoryIdIndex).OnTable(CategoryRegisterTable)
                    .OnColumn(CategoryIdColumn).Ascending();

            // LastModified defaults to the database's current time at insert, and this index
            // allows range scans by that time. A later change to a row does not update it through
            // this default.
            Create
                .Index(CategoryRegisterLastModifiedIndex).OnTable(CategoryRegisterTable)
                    .OnColumn(LastModifiedColumn).Ascending();

            // UID is nullable but defaults to a new GUID, so a row inserted without naming UID
            // gets a distinct value and passes this unique check. How many explicit NULLs the
            // index then accepts depends on the database engine.
            Create
                .Index(CategoryRegisterUidIndex).OnTable(CategoryRegisterTable)
                    .OnColumn(UidColumn).Ascending()
                    .WithOptions().Unique();
        }

        /// <summary>
        /// Nothing is moved or recalculated in this version.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        /// <summary>
        /// Every foreign key points at RecordID on Account or Category, and no delete or update
        /// rule is set. So the database's default applies, and deleting an account or category that
        /// still has balance, cache or register rows is refused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
            Create
                .ForeignKey(CategoryBalanceAccountForeignKey)
                .FromTable(CategoryBalanceTable)
                    .ForeignColumn(AccountIdColumn)
                .ToTable(AccountTable)
                    .PrimaryColumn(RecordIdColumn);

            Create
                .ForeignKey(CategoryBalanceCategoryForeignKey)
                .FromTable(CategoryBalanceTable)
                    .ForeignColumn(CategoryIdColumn)
                .ToTable(CategoryTable)
                    .PrimaryColumn(RecordIdColumn);

            // The cache has only the category link, matching its lack of an AccountId column.
            Create
                .ForeignKey(CategoryCacheCategoryForeignKey)
                .FromTable(CategoryCacheTable)
                    .ForeignColumn(CategoryIdColumn)
                .ToTable(CategoryTable)
                    .PrimaryColumn(RecordIdColumn);

            Create
                .ForeignKey(CategoryRegisterAccountForeignKey)
                .FromTable(CategoryRegisterTable)
                    .ForeignColumn(AccountIdColumn)
                .ToTable(AccountTable)
                    .PrimaryColumn(RecordIdColumn);

            Create
                .ForeignKey(CategoryRegisterCategoryForeignKey)
                .FromTable(CategoryRegisterTable)
                    .ForeignColumn(CategoryIdColumn)
                .ToTable(CategoryTable)
                    .PrimaryColumn(RecordIdColumn);
        }

        /// <summary>
        /// Nothing is removed in this version, so all earlier tables stay as they were.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
