using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using System;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0203
{
    [Migration(203)]
    public class V203Upgrade : VersionUpgrade
    {
        public const string CompanyPreferencesTable = "CompanyPreferences";
        public const string EInvoiceAPPInfoColumn = "EInvoiceAPPInfo";
        public const string CompanyInfoTable = "CompanyInfo";
        public const string NZBNColumn = "NZBN";
        public const string CustomerSellingDetailsTable = "CustomerSellingDetails";
        public const string NZBNNumberColumn = "NZBNNumber";
        public const string SendEInvoicesColumn = "SendEInvoices";
        
        // Query string to create a CompanyDefaultAccount where AccountIndex = 33 which linked account columns point to in FormPaymentSettings
        private const string CreateLinkedAccount = @"INSERT INTO [CompanyDefaultAccount] ([AccountIndex],[AccountRecordId],[IsNeeded]) VALUES (33,NULL,0);";

        #region Schema
        /// <summary>
        /// Do not run any queries or do inserts/updates/deletes in the schema migrations.
        /// These including DDL (Create, alter, rename table).
        /// These migrations run in SQLCE and remote databases shouldn't take advantages of business rules because
        /// code to insert into those tables may have changed in the actual application.
        /// </summary>
        protected override void AddNewSchema()
        {
            // The new text columns are nullable, so existing rows need no value.
            Alter.Table(CompanyPreferencesTable).AddColumn(EInvoiceAPPInfoColumn).AsString().Nullable();

            Alter.Table(CompanyInfoTable).AddColumn(NZBNColumn).AsString().Nullable();

            // SendEInvoices is NOT NULL, so the default of false is what fills existing customer
            // rows.
            Alter.Table(CustomerSellingDetailsTable)
                .AddColumn(NZBNNumberColumn).AsString().Nullable()
                .AddColumn(SendEInvoicesColumn).AsBoolean().NotNullable().WithDefaultValue(false);
        }

        #endregion

        #region AlterData
        /// <summary>
        /// Run all queries and inserts/updates/deletes here but do not do any DDL such as Alter or Create tables.  
        /// </summary>
        protected override void AlterData()
        {
            // Inserts one row for AccountIndex 33 with no account and IsNeeded 0. It does not
            // check whether such a row already exists.
            Task.Add((IMigrationProcessor processor)=>{
                processor.ExecuteNonQuery(CreateLinkedAccount);
            });
        }
        #endregion

        #region Constraints
        protected override void ApplyConstraints()
        {
        }

        #endregion

        #region Cleanup
        protected override void DropObsoleteSchema()
        {
        }
        #endregion
    }
}
