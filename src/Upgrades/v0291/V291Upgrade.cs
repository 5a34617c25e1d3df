/*
 * Clamps integer flag values in DraftEntityLine, DraftEntity and DraftEntityProperty to 0 or 1,
 * then retypes each of those columns as boolean. All the work is in AlterData, which the base Up
 * runs after the empty AddNewSchema and before the two empty steps that follow. Each column is
 * clamped with raw SQL before its type is altered, so NULLs and out-of-range values are settled
 * first. The IsReimbursed default is dropped before its change and restored after it, with
 * separate SQL for SQL CE and for SQL Server.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0291
{
    [Migration(291L)]
    public class V291Upgrade : VersionUpgrade
    {
        /// <summary>
        /// This version of Huxley needs more strict values for boolean and bit fields, 
        /// as certain DbZap databases have incorrect values.
        /// As the version of FluentMigrator we are using doesn't support TinyInt fields, 
        /// for types bit and they want boolean (they do not care about tinyint), we chose this way. 
        /// </summary>

        public const string DraftEntityTableName = "DraftEntity";
        /// <summary>
        /// The raw SQL below spells these table and column names out literally, so renaming a
        /// constant here does not change that SQL.
        /// </summary>
        public const string DraftEntityLineTableName = "DraftEntityLine";
        public const string DraftEntityPropertyTableName = "DraftEntityProperty";
        public const string IsCreditColumnName = "IsCredit";
        public const string TaxablePaymentsReportingColumnName = "TaxablePaymentsReporting";
        public const string IsReimbursedColumnName = "IsReimbursed";
        public const string ValueBoolColumnName = "ValueBool";

        protected override void AddNewSchema()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            // Values below 0 become 0 and values above 1 become 1, so an IsCredit of -3 becomes 0
            // and 7 becomes 1. A NULL IsCredit fails both tests and stays NULL through ELSE. A
            // NULL IsReimbursed becomes 0, which the NotNullable change below depends on.
            this.Execute.Sql(
            @"
                UPDATE [DraftEntityLine]
                SET 
                    [IsCredit] = 
                        CASE
                            WHEN [IsCredit] < 0 THEN 0
                            WHEN [IsCredit] > 1 THEN 1 
                            ELSE [IsCredit]
                        END,
        
                    [IsReimbursed] = 
                        CASE
                            WHEN [IsReimbursed] IS NULL OR [IsReimbursed] < 0 THEN 0
                            WHEN [IsReimbursed] > 1 THEN 1 
                            ELSE [IsReimbursed]
                        END;
            ");

            // The default bound to IsReimbursed is removed here so the column can be retyped, and
            // it is put back once the type change is done.
            if (this.IsSqlCe)
            {
                this.Execute.Sql("ALTER TABLE [DraftEntityLine] ALTER COLUMN [IsReimbursed] DROP DEFAULT");
            }
            else
            {
                // On SQL Server the default is a constraint whose name is not known in advance, so
                // it is looked up in sys.default_constraints by table and column and dropped
                // through dynamic EXEC. When no such default exists, nothing runs.
                this.Execute.Sql(
                    @"
                    DECLARE @ObjectName NVARCHAR(100)
                    IF EXISTS(SELECT * FROM sys.default_constraints
                              WHERE parent_object_id = OBJECT_ID('DraftEntityLine')
                              AND COL_NAME(parent_object_id, parent_column_id) = 'IsReimbursed')
                    BEGIN
                        SELECT @ObjectName = name
                        FROM sys.default_constraints
                        WHERE parent_object_id = OBJECT_ID('DraftEntityLine')
                          AND COL_NAME(parent_object_id, parent_column_id) = 'IsReimbursed';

                        EXEC('ALTER TABLE [DraftEntityLine] DROP CONSTRAINT ' + @ObjectName);
                    END
                ");
            }

            // NotNullable holds only because the update above turned every NULL IsReimbursed into
            // 0.
            this.Alter.Table(DraftEntityLineTableName).AlterColumn(IsReimbursedColumnName).AsBoolean().NotNullable();
            this.Alter.Table(DraftEntityLineTableName).AlterColumn(IsCreditColumnName).AsBoolean().Nullable();

            // Restores the default of 0 removed above. On SQL Server it comes back under a fixed
            // constraint name rather than the looked-up one.
            if (this.IsSqlCe)
            {
                this.Execute.Sql("ALTER TABLE [DraftEntityLine] ALTER COLUMN [IsReimbursed] SET DEFAULT 0");
            }
            else
            {
                this.Execute.Sql("ALTER TABLE [DraftEntityLine] ADD CONSTRAINT DF_DraftEntityLine_IsReimbursed DEFAULT 0 FOR [IsReimbursed]");
            }

            // Uses the same clamping for TaxablePaymentsReporting, including NULL to 0, even
            // though the column stays nullable after its type change.
            this.Execute.Sql(
            @"
                UPDATE [DraftEntity]
                SET [TaxablePaymentsReporting] = 
                    CASE
                        WHEN [TaxablePaymentsReporting] IS NULL OR [TaxablePaymentsReporting] < 0 THEN 0
                        WHEN [TaxablePaymentsReporting] > 1 THEN 1 
                        ELSE [TaxablePaymentsReporting]
                    END;
            ");
            this.Alter.Table(DraftEntityTableName).AlterColumn(TaxablePaymentsReportingColumnName).AsBoolean().Nullable();

            this.Execute.Sql(
            @"
                UPDATE [DraftEntityProperty]
                SET [ValueBool] = 
                    CASE
                        WHEN [ValueBool] IS NULL OR [ValueBool] < 0 THEN 0
                        WHEN [ValueBool] > 1 THEN 1 
                        ELSE [ValueBool]
                    END;
            ");

            this.Alter.Table(DraftEntityPropertyTableName).AlterColumn(ValueBoolColumnName).AsBoolean().Nullable();
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
