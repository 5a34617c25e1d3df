/*
 * Migration 214 adds a nullable PayslipName to PayrollCategory and queues two data tasks that fill
 * EInvoiceEvent from older EventProperty records. MigrateEInvoiceStatus turns each
 * semicolon-separated EInvoiceEvent property into a status row, and puts one synthetic sent row
 * before the first of them for each business event. MigrateSentAsEInvoiceStatus adds a sent row
 * for events that carry only a true SentAsEInvoice flag. Both tasks build the sent row through
 * GenerateInsertDataExpressionForSentEInvoice, and both skip single rows that fail to convert or
 * insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using FluentMigrator;
using FluentMigrator.Expressions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0214
{
    [Migration(214)]
    public class V214Upgrade : VersionUpgrade
    {
        public const string TablePayrollCategory = "PayrollCategory";
        public const string ColumnPayslipName = "PayslipName";

        /// <summary>
        /// Ordering by BusinessEventId and then RecordId keeps each event's properties in record
        /// order, and that order decides which row triggers the synthetic sent row.
        /// </summary>
        public const string EInvoiceEventPropertyQuery = @"SELECT * FROM [EventProperty] e WHERE e.[Name] LIKE 'EInvoiceEvent%' ORDER BY e.[BusinessEventId], e.[RecordId]";
        public const string EInvoiceAPPInfoQuery = @"SELECT [EInvoiceAPPInfo] FROM [CompanyPreferences]";
        /// <summary>
        /// The query takes only events with no EInvoiceEvent property, so the two tasks never both
        /// create a sent row for the same event.
        /// </summary>
        public const string EInvoiceSentAsEInvoiceQuery = @"SELECT * FROM [EventProperty] e WHERE e.[Name] = 'SentAsEInvoice' AND e.[BusinessEventId] NOT IN (SELECT ep.[BusinessEventId] FROM [EventProperty] ep WHERE ep.[Name] LIKE 'EInvoiceEvent%')";

        public const string EInvoiceEventTable = "EInvoiceEvent";
        public const string EInvoiceSentAsEInvoiceStatus = "INTRNL_SENT_AS_EINVOICE";

        /// <summary>
        /// Add new schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            Alter.Table(TablePayrollCategory)
                .AddColumn(ColumnPayslipName).AsString(Default_String_Size).Nullable();
        }

        /// <summary>
        /// Alter Data
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            // Adding the methods to Task only registers them, so neither of them runs inside this
            // method.
            Task.Add(MigrateEInvoiceStatus);
            Task.Add(MigrateSentAsEInvoiceStatus);
        }

         /// <summary>
        /// Apply constraints
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints() { }
 
        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema() { }
 
        private static void MigrateEInvoiceStatus(IMigrationProcessor processor)
        {
            var dataRows = processor.Read(EInvoiceEventPropertyQuery).Tables[0].Rows;
            // Groups the rows by business event and keeps the query order inside each list.
            Dictionary<int, List<DataRow>> dataRowsByBusinessEventId = new Dictionary<int, List<DataRow>>();
            foreach (DataRow dataRow in dataRows)
            {
                // This cast sits outside any try, so a BusinessEventId that is not an int ends the
                // whole task.
                var currentBusinessEventId = (int) dataRow["BusinessEventId"];

                List<DataRow> rowsByBusinessEventId;
                dataRowsByBusinessEventId.TryGetValue(currentBusinessEventId, out rowsByBusinessEventId);
                if (rowsByBusinessEventId == null)
                {
                    rowsByBusinessEventId = new List<DataRow>();
                }
                rowsByBusinessEventId.Add(dataRow);
                dataRowsByBusinessEventId[currentBusinessEventId] = rowsByBusinessEventId;
            }

            foreach (var rowsByBusinessEvents in dataRowsByBusinessEventId)
            {
                int currentBusinessEventId = rowsByBusinessEvents.Key;
                // The flag is reset for each business event, so at most one synthetic sent row is
                // inserted per event.
                var sentEventCreated = false;

                foreach (var e in rowsByBusinessEvents.Value.Select((value, index) => new { value, index }))
                {
                    var currentRow = e.value;
                    try
                    {
                        var valueString = currentRow["ValueString"];
                        if (DBNull.Value.Equals(valueString))
                            continue;
                        // The expected layout is date;devKey;status;responseCode;reason. For
                        // example, 'D;K1;ACCEPTED;200;OK' yields a sent row dated one day before D
                        // with key K1, and then a status row with ACCEPTED, 200 and OK.
                        String[] currentRowValueString = ((string)valueString).Split(';');
                        // The date is parsed with the current culture. A date that can't be parsed
                        // throws before the sent row is written, so a later row of the same event
                        // can still create it.
                        var dateOccurred = DateTime.Parse(currentRowValueString[0]);
                        var devKey = currentRowValueString[1];

                        // Create first event signaling eInvoice has been sent
                        if (!sentEventCreated)
                        {
                            // Fields 2 to 4 are read only after this insert. A value holding just
                            // a date and a key therefore still produces the sent row, but the
                            // failed status insert is skipped.
                            processor.Process(GenerateInsertDataExpressionForSentEInvoice(currentBusinessEventId, dateOccurred.AddDays(-1), devKey));
                            sentEventCreated = true;
                        }

                        InsertDataExpression expression = new InsertDataExpressionBuilder()
                            .IntoTable(EInvoiceEventTable)
                            .Row(new
                            {
                                BusinessEventId = currentBusinessEventId,
                                DateOccurred = dateOccurred,
                                APPDevKey = devKey,
                                StatusCode = currentRowValueString[2],
                                ResponseCode = currentRowValueString[3],
                                ResponseReason = currentRowValueString[4]
                            }).Expression;
                        processor.Process(expression);

                    } catch
                    {
                        // No idea what value is corrupted let continue.
                    }
                }
            }
        }

        private static void MigrateSentAsEInvoiceStatus(IMigrationProcessor processor)
        {
            DataSet sentAsEInvoiceEvents = processor.Read(EInvoiceSentAsEInvoiceQuery);
            DataRowCollection rowData = processor.Read(EInvoiceAPPInfoQuery).Tables[0].Rows;
            // Every inserted row uses the single EInvoiceAPPInfo value from CompanyPreferences as
            // its key. With zero or several preference rows, or a null value, the key is an empty
            // string.
            string rowAppDevKey = (rowData.Count == 1 && !DBNull.Value.Equals(rowData[0]["EInvoiceAPPInfo"])) ? (string) rowData[0]["EInvoiceAPPInfo"] : "";
            foreach (DataRow row in sentAsEInvoiceEvents.Tables[0].Rows)
            {
                try
                {
                    // A null ValueBool makes this cast throw and the catch skips the row. False
                    // flags are skipped by the check below, so only true flags reach the insert.
                    var rowValue = (bool)row["ValueBool"];
                    var rowBusinessEventId = (int)row["BusinessEventId"];

                    if (DBNull.Value.Equals(rowValue) || !rowValue)
                        continue;
                    
                    // DateTime.Now stamps the row with the local time of the machine running the
                    // upgrade.
                    processor.Process(GenerateInsertDataExpressionForSentEInvoice(rowBusinessEventId, DateTime.Now, rowAppDevKey));
                } catch
                {
                    // Failing silently here, as there is nothing much we can do
                }
            }
        }

        /// <summary>
        /// Builds an insert of a sent event with status INTRNL_SENT_AS_EINVOICE but does not run
        /// it. ResponseCode and ResponseReason are left out and stay null.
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
