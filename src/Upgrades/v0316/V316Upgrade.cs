/*
 * Migration 316 sets PrintOnlinePaymentInvoicePdfAppendix to 1 on CompanyPreferences rows and then
 * makes 1 the default for that column. It uses one SQL path for SQL CE and another for SQL Server,
 * and the schema, constraint and drop steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0316
{
    [Migration(0316)] // Upgrading to 27.1
    public class V316Upgrade : VersionUpgrade
    {
        public const string CompanyPreferencesTableName = "CompanyPreferences";
        public const string PrintOnlinePaymentInvoicePdfAppendixColumnName = "PrintOnlinePaymentInvoicePdfAppendix";

        #region Overrides of VersionUpgrade

        protected override void AddNewSchema()
        {
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so every existing row ends up with 1 whatever it held
        /// before; the default change that follows affects only rows inserted later.
        /// </summary>
        protected override void AlterData()
        {
            //CompanyPreferences
            this.Execute.Sql(@"
                UPDATE [CompanyPreferences]
                SET [PrintOnlinePaymentInvoicePdfAppendix] = 1;
            ");

            // SQL CE accepts ALTER COLUMN DROP DEFAULT and SET DEFAULT directly, so this branch
            // swaps the default without looking up a constraint name.
            if (this.IsSqlCe)
            {
                this.Execute.Sql(@"ALTER TABLE [CompanyPreferences] ALTER COLUMN [PrintOnlinePaymentInvoicePdfAppendix] DROP DEFAULT");
                this.Execute.Sql(@"ALTER TABLE [CompanyPreferences] ALTER COLUMN [PrintOnlinePaymentInvoicePdfAppendix] SET DEFAULT 1");
            }
            else
            {
                // On SQL Server a default is a named constraint whose name may be
                // system-generated, so the batch looks it up in sys.default_constraints and drops
                // it through EXEC, because DROP CONSTRAINT needs a literal name; IF EXISTS skips
                // the drop when the column has no default.
                this.Execute.Sql(@"
                    DECLARE @ObjectName NVARCHAR(100)
                    IF EXISTS(SELECT * FROM sys.default_constraints
                              WHERE parent_object_id = OBJECT_ID('CompanyPreferences')
                              AND COL_NAME(parent_object_id, parent_column_id) = 'PrintOnlinePaymentInvoicePdfAppendix')
                    BEGIN
                        SELECT @ObjectName = name
                        FROM sys.default_constraints
                        WHERE parent_object_id = OBJECT_ID('CompanyPreferences')
                          AND COL_NAME(parent_object_id, parent_column_id) = 'PrintOnlinePaymentInvoicePdfAppendix';

                        EXEC('ALTER TABLE [CompanyPreferences] DROP CONSTRAINT ' + @ObjectName);
                    END
                ");

                // This must run after the drop, since a column can hold only one default
                // constraint; the fixed name
                // DF_CompanyPreferences_PrintOnlinePaymentInvoicePdfAppendix lets the constraint
                // be dropped by name later.
                this.Execute.Sql(@"ALTER TABLE [CompanyPreferences] ADD CONSTRAINT DF_CompanyPreferences_PrintOnlinePaymentInvoicePdfAppendix DEFAULT 1 FOR [PrintOnlinePaymentInvoicePdfAppendix]");
            }
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        #endregion
    }
}
