/*
 * Adds an electronic reporting specification version 11.0 beside the existing 10.0 one as
 * data-only migration 89; the schema steps do nothing. AlterData queues ExecuteERSChanges, which
 * first resets the effective date of a 10.0 row. It then reads the payroll current year and the
 * 10.0 row, and inserts an 11.0 row with the same data template id. For payroll years of 2013 or
 * later, it points the payment summary session linked to the 10.0 row at the new 11.0 row. Each
 * step returns early when the row it needs is missing.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0089
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FluentMigrator;
    using FluentMigrator.Builders.Select;
    using FluentMigrator.Expressions;

    /// <summary>
    /// Upgrade from v88 to 89
    /// </summary>
    /// <seealso cref="VersionUpgrade" />
    [Migration(89)]
    public class V89Upgrade : VersionUpgrade
    {
        private const string OldERSVersionNumber = "10.0";
        private const string NewERSVersionNumber = "11.0";
        private const string PayrollSettingsTable = "PayrollSettings";
        private const string ElectronicReportingSpecificationTable = "ElectronicReportingSpecification";
        private const string PaymentSummarySessionTable = "PaymentSummarySession";
        private const string CurrentYearColumn = "CurrentYear";
        private const string ElectronicReportingSpecificationIdColumn = "ElectronicReportingSpecificationId";
        private const string EffectiveDateColumn = "EffectiveDate";
        /// <summary>
        /// Effective dates written to the 10.0 row and to the inserted 11.0 row.
        /// </summary>
        private static readonly DateTime ErsVersion10EffectiveDate = new DateTime(2010, 1, 1);
        private static readonly DateTime ErsVersion11EffectiveDate = new DateTime(2012, 7, 1);

        /// <inheritdoc />
        protected override void AddNewSchema()
        {
            // No schema changes
        }

        /// <inheritdoc />
        protected override void AlterData()
        {
            // ExecuteERSChanges takes the IMigrationProcessor through which every select, insert
            // and update below is run.
            Task.Add(ExecuteERSChanges);
        }

        /// <inheritdoc />
        protected override void ApplyConstraints()
        {
            // No schema changes
        }

        /// <inheritdoc />
        protected override void DropObsoleteSchema()
        {
            // No schema changes
        }

        private static void ExecuteERSChanges(IMigrationProcessor processor)
        {
            // Runs before the payroll check, so the 10.0 effective date is corrected even when
            // PayrollSettings has no row and the rest is skipped.
            UpdateElectronicReportingSpecificationRecordForVersion10(processor);

            var selectCurrentYearForPayroll = new SelectDataExpressionBuilder()
                .Column(CurrentYearColumn)
                .From(PayrollSettingsTable)
                .Where(new { });

            // The empty anonymous filter reads every PayrollSettings row, but only the first row's
            // CurrentYear is used; with no rows the upgrade stops here.
            var payrollSettingCurrentYearResult = processor.Process(selectCurrentYearForPayroll).FirstOrDefault();

            if (payrollSettingCurrentYearResult == null)
            {
                return;
            }

            var selectCurrentERS = new SelectDataExpressionBuilder()
                .All
                .From(ElectronicReportingSpecificationTable)
                .Where(new { });

            // Filters on Version in memory; SingleOrDefault throws if more than one 10.0 row
            // exists, and no 10.0 row means there is nothing to copy.
            var ersLiveRecord = processor.Process(selectCurrentERS)
                .SingleOrDefault(e => e.Version == OldERSVersionNumber);

            if (ersLiveRecord == null)
            {
                return;
            }

            // The 11.0 row is inserted whatever the payroll year; only the session move below
            // depends on it.
            InsertNewElectronicReportingSpecificationVersion(processor, ersLiveRecord.ElectronicReportingSpecificationDataTemplateId);

            // For example, CurrentYear 2013 moves the session to 11.0, while 2012 leaves it on the
            // 10.0 record.
            if (payrollSettingCurrentYearResult.CurrentYear >= 2013)
            {
                var paymentSummarySession = GetPaymentSummarySessionByERSId(processor, ersLiveRecord.RecordId);

                if (paymentSummarySession == null)
                {
                    return;
                }

                // The new row's id is read back by its version number rather than taken from the
                // insert.
                var updatedErsRecordId = SelectERSRecordBasedOnVersionNumber(processor);

                UpdatePaymentSummarySessionRecord(
                    processor,
                    paymentSummarySession.RecordId,
                    updatedErsRecordId);
            }
        }

        private static void UpdateElectronicReportingSpecificationRecordForVersion10(IMigrationProcessor processor)
        {
            var selectCurrentERS = new SelectDataExpressionBuilder()
               .All
               .From(ElectronicReportingSpecificationTable)
               .Where(new { Version = OldERSVersionNumber });

            // Takes the first 10.0 row whose effective date differs from the version-10 date. If
            // every 10.0 row already has that date, nothing is updated, so a rerun changes
            // nothing.
            var ersLiveRecord = processor.Process(selectCurrentERS)
                .FirstOrDefault(e => (DateTime)e.EffectiveDate != ErsVersion10EffectiveDate);

            if (ersLiveRecord == null)
            {
                return;
            }

            var set = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>(EffectiveDateColumn, ErsVersion10EffectiveDate),
            };

            var where = new List<KeyValuePair<string, object>>
            {
                // Matching on the record id limits the update to that one row, even when several
                // 10.0 rows exist.
                new KeyValuePair<string, object>(RecordId_Column, ersLiveRecord.RecordId),
            };

            var expression = new UpdateDataExpression
            {
                TableName = ElectronicReportingSpecificationTable,
                Set = set,
                Where = where,
            };

            processor.Process(expression);
        }

        /// <summary>
        /// Returns the first session row, holding only its RecordId, that references the given id,
        /// or null when none does. Any further sessions on the same specification are not moved.
        /// </summary>
        private static dynamic GetPaymentSummarySessionByERSId(IMigrationProcessor processor, int ersId)
        {
            var selectPaymentSummarySession = new SelectDataExpressionBuilder()
               .Column(RecordId_Column)
               .From(PaymentSummarySessionTable)
               .Where(new { ElectronicReportingSpecificationId = ersId });

            return processor.Process(selectPaymentSummarySession).FirstOrDefault();
        }

        private static int SelectERSRecordBasedOnVersionNumber(IMigrationProcessor processor)
        {
            var selectUpdatedERS = new SelectDataExpressionBuilder()
               .Column(RecordId_Column)
               .From(ElectronicReportingSpecificationTable)
               .Where(new { Version = NewERSVersionNumber });

            // First throws when no 11.0 row exists; the caller only calls this after inserting
            // one.
            var ersLiveRecord = processor.Process(selectUpdatedERS).First();

            return ersLiveRecord.RecordId;
        }

        private static void UpdatePaymentSummarySessionRecord(
            IMigrationProcessor processor,
            int paymentSummarySessionId,
            int ersRecordId)
        {
            // Only the session's ElectronicReportingSpecificationId changes, on the single row
            // matched by its record id.
            var set = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>(ElectronicReportingSpecificationIdColumn, ersRecordId),
            };

            var where = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>(RecordId_Column, paymentSummarySessionId),
            };

            var expression = new UpdateDataExpression
            {
                TableName = PaymentSummarySessionTable,
                Set = set,
                Where = where,
            };

            processor.Process(expression);
        }

        private static void InsertNewElectronicReportingSpecificationVersion(
            IMigrationProcessor processor,
            int electronicReportingSpecificationDataTemplateId)
        {
            // Only version, effective date and data template id are given, so any other columns
            // take their database defaults.
            var insertERSExpression = new InsertDataExpressionBuilder()
                .IntoTable(ElectronicReportingSpecificationTable)
                .Row(new
                {
                    Version = NewERSVersionNumber,
                    EffectiveDate = ErsVersion11EffectiveDate,
                    ElectronicReportingSpecificationDataTemplateId = electronicReportingSpecificationDataTemplateId,
                })
                .Expression;

            processor.Process(insertERSExpression);
        }
    }
}
