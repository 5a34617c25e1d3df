/*
 * Migration 212 adds a rowversion ChangeCtr column to EInvoiceEvent when it is missing. Through
 * raw SQL, it also makes the two default receipt email columns of CompanyPreferences nullable with
 * fixed lengths.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0212
{
    [Migration(212)]
    public class V212Upgrade : VersionUpgrade
    {
        public const string TableEInvoiceEvent = "EInvoiceEvent";
        public const string TableCompanyPreferences = "CompanyPreferences";
        public const string ColumnChangeCtr = "ChangeCtr";
        public const string ColumnDefaultReceiptEmailBody = "DefaultReceiptEmailBody";
        public const string ColumnDefaultReceiptEmailSubject = "DefaultReceiptEmailSubject";

        /// <summary>
        /// Add new schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // The existence check lets this step run on a database that already has the column
            // without failing on a duplicate add.
            if (!Schema.Table(TableEInvoiceEvent).Column(ColumnChangeCtr).Exists())
            {
                // SQL Server generates rowversion values on each insert and update, so the
                // non-null column needs no default for existing rows.
                Alter.Table(TableEInvoiceEvent)
                    .AddColumn(ColumnChangeCtr).AsCustom("rowversion").NotNullable();
            }
        }

        /// <summary>
        /// Alter Data
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData() { }

        /// <summary>
        /// Apply constraints
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints() 
        {
            // These raw ALTER statements change type and nullability in place. If a stored value
            // is longer than the new length, the database rejects the statement.
            Execute.Sql("ALTER TABLE [CompanyPreferences] ALTER COLUMN [DefaultReceiptEmailSubject] nvarchar(256) NULL");
            Execute.Sql("ALTER TABLE [CompanyPreferences] ALTER COLUMN [DefaultReceiptEmailBody] nvarchar(4000) NULL");
        }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema() { }
    }
}
