/*
 * Adds fiscal rollover tracking to AccountingProperties and creates the ProfitSplit and
 * ProfitSplitAllocation tables. Each allocation line belongs to one profit split and may point to
 * a current earnings account and a retained earnings account. AddNewSchema builds the tables and
 * indexes, and ApplyConstraints declares the three foreign keys linking allocations to ProfitSplit
 * and Account. Table and column names are public constants, so other code can refer to the same
 * names.
 */
using FluentMigrator;
using static VALNEVIK.Huxley.DataUpgrader.Extensions.MigrationExtensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0112
{
    [Migration(112)]
    public class V112Upgrade : VersionUpgrade
    {
        public const string AccountingPropertiesTable = "AccountingProperties";
        public const string PreviousFiscalYearColumn = "PreviousFiscalYear";
        public const string PreviousLastFiscalMonthColumn = "PreviousLastFiscalMonth";
        public const string RolloverReversalDateColumn = "RolloverReversalDate";

        public const string ProfitSplitTable = "ProfitSplit";
        public const string CompanyTypeColumn = "CompanyType";
        public const string FiscalYearColumn = "FiscalYear";
        public const string LastFiscalMonthColumn = "LastFiscalMonth";

        public const string ProfitSplitAllocationTable = "ProfitSplitAllocation";
        public const string ProfitSplitRecordIdColumn = "ProfitSplitRecordId";
        public const string CurrentEarningsAccountRecordIdColumn = "CurrentEarningsAccountRecordId";
        public const string RetainedEarningsAccountRecordIdColumn = "RetainedEarningsAccountRecordId";
        public const string AllocationTypeColumn = "AllocationType";
        public const string AllocationValueColumn = "AllocationValue";
        public const string LineNumberColumn = "LineNumber";

        public const string AccountTable = "Account";

        protected override void AddNewSchema()
        {
            // All three new columns are nullable, so existing AccountingProperties rows are left
            // holding NULL and need no default.
            Alter.Table(AccountingPropertiesTable).AddColumn(PreviousFiscalYearColumn).AsInt32().Nullable()
                .AddColumn(PreviousLastFiscalMonthColumn).AsInt32().Nullable()
                .AddColumn(RolloverReversalDateColumn).AsDateTime().Nullable();

            Create.Table(ProfitSplitTable)
                .WithCommonColumns()
                .WithColumn(CompanyTypeColumn).AsInt32().NotNullable()
                .WithColumn(FiscalYearColumn).AsInt32().NotNullable()
                .WithColumn(LastFiscalMonthColumn).AsInt32().NotNullable();

            // Uid and timestamp columns are added through the shared helpers after the table is
            // created, the same way older tables gain them.
            AddUidColumnToTable(ProfitSplitTable);
            AddTimestampColumnsToTable(ProfitSplitTable);

            // Each allocation must name its ProfitSplit, but either earnings account may be
            // absent; AllocationType, AllocationValue and LineNumber are required.
            Create.Table(ProfitSplitAllocationTable)
                .WithCommonColumns()
                .WithColumn(ProfitSplitRecordIdColumn).AsInt32().NotNullable()
                .WithColumn(CurrentEarningsAccountRecordIdColumn).AsInt32().Nullable()
                .WithColumn(RetainedEarningsAccountRecordIdColumn).AsInt32().Nullable()
                .WithColumn(AllocationTypeColumn).AsInt32().NotNullable()
                .WithColumn(AllocationValueColumn).AsDecimal().NotNullable()
                .WithColumn(LineNumberColumn).AsInt32().NotNullable();

            // There is one index per foreign key column, each backing a key created in
            // ApplyConstraints.
            AddIndex(ProfitSplitAllocationTable, ProfitSplitRecordIdColumn).Ascending();
            AddIndex(ProfitSplitAllocationTable, CurrentEarningsAccountRecordIdColumn).Ascending();
            AddIndex(ProfitSplitAllocationTable, RetainedEarningsAccountRecordIdColumn).Ascending();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            // Allocation rows must reference an existing ProfitSplit record id.
            Create.ForeignKey("FK_ProfitSplitAllocation_ProfitSplit")
                .FromTable(ProfitSplitAllocationTable).ForeignColumn(ProfitSplitRecordIdColumn)
                .ToTable(ProfitSplitTable).PrimaryColumn(RecordId_Column);

            // The account keys allow NULL in the source column; only a non-null value must match
            // an Account record id.
            Create.ForeignKey("FK_ProfitSplitAllocation_CurrentEarningsAccount")
                .FromTable(ProfitSplitAllocationTable).ForeignColumn(CurrentEarningsAccountRecordIdColumn)
                .ToTable(AccountTable).PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_ProfitSplitAllocation_RetainedEarningsAccount")
                .FromTable(ProfitSplitAllocationTable).ForeignColumn(RetainedEarningsAccountRecordIdColumn)
                .ToTable(AccountTable).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
