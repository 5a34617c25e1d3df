using FluentMigrator;
using FluentMigrator.Expressions;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0206
{
    [Migration(206)]
    public class V206Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Name of the FormPaymentSettings Table.
        /// </summary>
        public const string TableFormPaymentSettings = "FormPaymentSettings";
        public const string CompanyPreferencesTable = "CompanyPreferences";
        public const string EInvoiceAPPInfoColumn = "EInvoiceAPPInfo";
        public const string CompanyInfoTable = "CompanyInfo";
        public const string NZBNColumn = "NZBN";
        public const string CustomerSellingDetailsTable = "CustomerSellingDetails";
        public const string NZBNNumberColumn = "NZBNNumber";

        /// <summary>
        /// Name of BankingDetailsId Column.
        /// </summary>
        public const string ColumnBankingDetailsId = "BankingDetailsId";

        /// <summary>
        /// Name of AccountName Column.
        /// </summary>
        public const string ColumnAccountName = "AccountName";

        /// <summary>
        /// Name of AccountNumber Column.
        /// </summary>
        public const string ColumnAccountNumber = "AccountNumber";
        /// <summary>
        /// Name of BankName Column.
        /// </summary>
        public const string ColumnBankName = "BankName";

        /// <summary>
        /// Name of BankNumber Column.
        /// </summary>
        public const string ColumnBankNumber = "BankNumber";

        /// <summary>
        /// SQL to get linked account
        /// </summary>
        public const string LinkedAccountQuery = "SELECT * FROM [CompanyDefaultAccount] WHERE [AccountIndex]=33";

        /// <summary>
        /// SQL to set BankingDetailsId to null
        /// </summary>
        public const string SetFKToNull = "UPDATE [FormPaymentSettings] SET [BankingDetailsId]=NULL";

        /// <summary>
        /// SQL to get BankingDetails records
        /// </summary>
        public const string BankingDetailsQuery = @"SELECT * FROM [BankingDetails] b INNER JOIN [FormPaymentSettings] f ON b.[RecordId]=f.[BankingDetailsId]";
        /// <summary>
        /// Run only when LinkedAccountQuery returns no rows, so index 33 is not added twice.
        /// </summary>
        public const string CreateLinkedAccount = @"INSERT INTO [CompanyDefaultAccount] ([AccountIndex],[AccountRecordId],[IsNeeded]) VALUES (33,NULL,0);";

        #region Schema
        /// <summary>
        /// Do not run any queries or do inserts/updates/deletes in the schema migrations.
        /// These including DDL (Create, alter, rename table).
        /// These migrations run in SQLCE and remote databases shouldn't take advantages of business rules because
        /// code to insert into those tables may have changed in the actual application.
        /// </summary>
        protected override void AddNewSchema()
        {
            //change to nullable.
            Execute.Sql($"ALTER TABLE [{TableFormPaymentSettings}] ALTER COLUMN [{ColumnBankingDetailsId}] INT NULL");

            //add new columns
            Alter.Table(TableFormPaymentSettings)
                .AddColumn(ColumnAccountName).AsString().Nullable()
                .AddColumn(ColumnAccountNumber).AsString().Nullable()
                .AddColumn(ColumnBankName).AsString().Nullable()
                .AddColumn(ColumnBankNumber).AsString().Nullable();

            // Fixes each of these three text columns at 256 characters.
            Alter.Table(CompanyPreferencesTable).AlterColumn(EInvoiceAPPInfoColumn).AsString(256).Nullable();

            Alter.Table(CompanyInfoTable).AlterColumn(NZBNColumn).AsString(256).Nullable();

            Alter.Table(CustomerSellingDetailsTable).AlterColumn(NZBNNumberColumn).AsString(256).Nullable();
        }

        #endregion

        #region AlterData
        /// <summary>
        /// Run all queries and inserts/updates/deletes here but do not do any DDL such as Alter or Create tables.  
        /// These methods only run at upgrade. For SQL CE, the scripts will be added to the deployed database.
        /// </summary>
        protected override void AlterData()
        {
            // Order matters. The copy joins on BankingDetailsId, which the cleanup step later sets
            // to NULL.
            Task.Add(MigrateBankAndAccount);
            Task.Add(CreateLinkedAccountIfNecessary);
        }
        #endregion

        #region Constraints
        protected override void ApplyConstraints()
        {
            //empty
        }

        #endregion

        #region Cleanup
        protected override void DropObsoleteSchema()
        {
            //Set  foreign key to null
            Task.Add((IMigrationProcessor processor)=>
            {
                // After this runs, BankingDetailsQuery matches no rows, so MigrateBankAndAccount
                // must already have run.
                processor.ExecuteNonQuery(SetFKToNull);
            });
        }

        /// <summary>
        /// Creates the linked account row if Needed
        /// </summary>
        /// <param name="processor"></param>
        private static void CreateLinkedAccountIfNecessary(IMigrationProcessor processor)
        {
            // Any existing row for index 33 counts, whatever its AccountRecordId is.
            var needed = processor.Read(LinkedAccountQuery).Tables[0].Rows.Count == 0;
            if (needed)  processor.ExecuteNonQuery(CreateLinkedAccount);
        }

        /// <summary>
        /// Responsible for copying the required columns from BankingDetails table to FormPaymentSettings
        /// </summary>
        /// <param name="processor"></param>
        private static void MigrateBankAndAccount(IMigrationProcessor processor){
            // Inner join, so BankingDetails rows not referenced from FormPaymentSettings are not
            // copied.
            var dt = processor.Read(BankingDetailsQuery).Tables[0]; //maintenance db copy.  Must migrate here.
            foreach(DataRow row in dt.Rows){
                // DBNull is turned into null so that the update expression writes NULL.
                var set = new List<KeyValuePair<string, object>>(){
                    new KeyValuePair<string, object>(ColumnBankName, DBNull.Value.Equals(row[ColumnBankName])?null:row[ColumnBankName]),
                    new KeyValuePair<string, object>(ColumnBankNumber, DBNull.Value.Equals(row[ColumnBankNumber])?null:row[ColumnBankNumber]),
                    new KeyValuePair<string, object>(ColumnAccountName, DBNull.Value.Equals(row[ColumnAccountName])?null:row[ColumnAccountName]),
                    new KeyValuePair<string, object>(ColumnAccountNumber, DBNull.Value.Equals(row[ColumnAccountNumber])?null:row[ColumnAccountNumber])
                };
                var where = new List<KeyValuePair<string, object>>(){
                    // RecordId is matched against BankingDetailsId, so it must be the
                    // BankingDetails key from the join.
                    new KeyValuePair<string, object>(ColumnBankingDetailsId, row["RecordId"])
                };
                var exp = new UpdateDataExpression{
                    TableName = TableFormPaymentSettings,
                    Set = set,
                    Where = where
                };
                // The join yields one row per referencing settings row. A BankingDetails record
                // shared by several settings rows is therefore written more than once, with the
                // same values each time.
                processor.Process(exp);
            }
        }
        #endregion
    }
}
