/*
 * Adds columns to a batch of existing tables, resets LastModified on every Card row, and removes
 * the IX_Card_Created index from Card. The exact columns each table gains are defined in the
 * shared AddUidColumnToTable and AddTimestampColumnsToTable helpers. ApplyConstraints is empty
 * because this version adds no key or constraint.
 */
using FluentMigrator;
using System;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0106
{
    [Migration(106)]
    public class V106Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            // These four tables receive both the uid column and the timestamp columns; every table
            // listed after them receives only the timestamp columns.
            AddUidColumnToTable("BankFeedTransaction");
            AddTimestampColumnsToTable("BankFeedTransaction");
            AddUidColumnToTable("EmployeePayrollDetails");
            AddTimestampColumnsToTable("EmployeePayrollDetails");
            AddUidColumnToTable("EmploymentClassification");
            AddTimestampColumnsToTable("EmploymentClassification");
            AddUidColumnToTable("SuperannuationFund");
            AddTimestampColumnsToTable("SuperannuationFund");

            AddTimestampColumnsToTable("Account");
            AddTimestampColumnsToTable("AccountingProperties");
            AddTimestampColumnsToTable("AccountRegister");
            AddTimestampColumnsToTable("Activity");
            AddTimestampColumnsToTable("ActivitySlip");
            AddTimestampColumnsToTable("BusinessEvent");
            AddTimestampColumnsToTable("Category");
            AddTimestampColumnsToTable("CompanyDefaultAccount");
            AddTimestampColumnsToTable("Item");
            AddTimestampColumnsToTable("Job");
            AddTimestampColumnsToTable("JobRegister");
            AddTimestampColumnsToTable("JournalTransaction");
            AddTimestampColumnsToTable("Location");
            AddTimestampColumnsToTable("PayrollCategory");
            AddTimestampColumnsToTable("PurchaseOrder");
            AddTimestampColumnsToTable("PurchaseQuote");
            AddTimestampColumnsToTable("SaleOrder");
            AddTimestampColumnsToTable("SaleQuote");
            AddTimestampColumnsToTable("TaxCode");
            AddTimestampColumnsToTable("TaxTable");
            AddTimestampColumnsToTable("TimesheetEntry");
            AddTimestampColumnsToTable("User");
        }

        protected override void AlterData()
        {
            // With no WHERE clause, every Card row gets the same value: midnight UTC of the day
            // the upgrade runs. The value is written with the sortable "s" pattern
            // (yyyy-MM-ddTHH:mm:ss), so the literal does not depend on the server's date-format
            // settings.
            Execute.Sql(string.Format("UPDATE [Card] SET [LastModified] = '{0}'", DateTime.UtcNow.Date.ToString("s")));
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
            // The index must exist on Card when this runs, or the generated DROP INDEX fails.
            Delete.Index("IX_Card_Created").OnTable("Card");
        }
    }
}
