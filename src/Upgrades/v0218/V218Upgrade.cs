/*
 * Migration 218 adds four payroll columns across three tables. It also queues a task that writes
 * the sent-as-eInvoice EInvoiceEvent row for business events that still lack one. The task repeats
 * the one in migration 214, but it selects events by what EInvoiceEvent already holds, so events
 * handled there don't get a second sent row.
 */
using System;
using System.Data;
using FluentMigrator;
using FluentMigrator.Expressions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0218
{
    [Migration(218)]
    public class V218Upgrade : VersionUpgrade
    {
        public const string TableEmployeePayEvent = "EmployeePayEvent";
        public const string ColumnIsAdjustment = "IsAdjustment";

        public const string TableEmployeePayrollDetails = "EmployeePayrollDetails";
        public const string ColumnOriginCountry = "OriginCountry";
        public const string ColumnStpEmploymentBasis = "StpEmploymentBasis";

        public const string TableEmployeeTerminationDetail = "EmployeeTerminationDetails";
        public const string ColumnCessationCode = "CessationCode";

        /// <summary>
        /// The status text in this query must stay equal to EInvoiceSentAsEInvoiceStatus.
        /// Otherwise, events that already have a sent row would be selected again and given a
        /// duplicate.
        /// </summary>
        public const string EInvoiceSentAsEInvoiceQuery = @"SELECT * FROM [EventProperty] e WHERE e.[Name] = 'SentAsEInvoice' AND e.[BusinessEventId] NOT IN (SELECT BusinessEventId FROM EInvoiceEvent WHERE StatusCode = 'INTRNL_SENT_AS_EINVOICE');";

        public const string EInvoiceAPPInfoQuery = @"SELECT [EInvoiceAPPInfo] FROM [CompanyPreferences]";

        public const string EInvoiceEventTable = "EInvoiceEvent";
        public const string EInvoiceSentAsEInvoiceStatus = "INTRNL_SENT_AS_EINVOICE";
        /// <summary>
        /// Add new schema
        /// </summary>
        protected override void AddNewSchema()
        {
            // The false default fills existing pay events, which lets the non-null column be added
            // to a populated table.
            Alter.Table(TableEmployeePayEvent)
                .AddColumn(ColumnIsAdjustment).AsBoolean().NotNullable().WithDefaultValue(false);

            // The column is nullable, but inserts that leave it out get an empty string from the
            // default.
            Alter.Table(TableEmployeePayrollDetails)
                .AddColumn(ColumnOriginCountry).AsString(Default_String_Size).Nullable().WithDefaultValue("");
            Alter.Table(TableEmployeePayrollDetails)
                .AddColumn(ColumnStpEmploymentBasis).AsInt32().Nullable();

            Alter.Table(TableEmployeeTerminationDetail)
                .AddColumn(ColumnCessationCode).AsInt32().Nullable();
        }

        /// <summary>
        /// Data changes, snapshot creation, etc...
        /// </summary>
        protected override void AlterData()
        {
            Task.Add(MigrateSentAsEInvoiceStatus);
        }

        /// <summary>
        /// Apply constraints
        /// </summary>
        protected override void ApplyConstraints() { }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        protected override void DropObsoleteSchema() { }

        private static void MigrateSentAsEInvoiceStatus(IMigrationProcessor processor)
        {
            DataSet sentAsEInvoiceEvents = processor.Read(EInvoiceSentAsEInvoiceQuery);
            DataRowCollection rowData = processor.Read(EInvoiceAPPInfoQuery).Tables[0].Rows;
            // The key comes from CompanyPreferences only when exactly one row exists and its
            // EInvoiceAPPInfo is not null. In any other case an empty string is written.
            string rowAppDevKey = (rowData.Count == 1 && !DBNull.Value.Equals(rowData[0]["EInvoiceAPPInfo"])) ? (string)rowData[0]["EInvoiceAPPInfo"] : "";
            foreach (DataRow row in sentAsEInvoiceEvents.Tables[0].Rows)
            {
                object rowValue = row["ValueBool"];
                int rowBusinessEventId = (int)row["BusinessEventId"];
                // Null and false flags are both skipped by explicit checks. No catch surrounds the
                // loop, so a BusinessEventId that is not an int, or a failing insert, stops the
                // task.
                if (!DBNull.Value.Equals(rowValue))
                {
                    if ((bool)rowValue)
                    {
                        // The row is dated with the local time at which the upgrade runs.
                        processor.Process(GenerateInsertDataExpressionForSentEInvoice(rowBusinessEventId, DateTime.Now, rowAppDevKey));
                    }
                }
            }
        }
        
        /// <summary>
        /// This is the same insert as in migration 214: a sent event with only the four listed
        /// columns set, returned for the caller to process.
        /// </summary>
        private static InsertDataExpression GenerateInsertDataExpressionForSentEInvoice(int businessEventId, DateTime dateOccurred, string devKey)
        {
            return new InsertDataExpressionBuilder()
                .IntoTable(EInvoiceEventTable)
                .Row(new
                {
                    BusinessEventId = businessEventId,
                    DateOccurred = dateOccurred,
                    APPDevKey = devKey,
                    StatusCode = EInvoiceSentAsEInvoiceStatus
                }).Expression;
        }
    }
}
