using System.Linq;
using VALNEVIK.Huxley.DataUpgrader;
using Xunit;

namespace Huxley.DataUpgrader.Tests
{
    public class UpgraderTests
    {
        [Fact]
        public void GetAvailableUpgradeVersions_lists_every_upgrade_ascending()
        {
            // No CompanyFile is built here; the list comes from the Upgrader alone.
            var versions = new Upgrader("Data Source=unused.db", DbProvider.SqlCe).GetAvailableUpgradeVersions();

            // Versions 70 to 325 span 256 numbers but only 216 have an upgrade, so 40 numbers in
            // that range are skipped.
            Assert.Equal(216, versions.Length);
            Assert.Equal(70, versions.First());
            Assert.Equal(325, versions.Last());
            // Assert.Equal compares the two sequences element by element, so the list must already
            // be in ascending order.
            Assert.Equal(versions.OrderBy(v => v), versions);
        }

        [Fact]
        public void Upgrade_takes_a_version_69_file_through_every_upgrade_to_the_newest()
        {
            using var file = CompanyFile.At69();

            // Called with no target, Upgrade applies every upgrade above the current version.
            file.Upgrader.Upgrade();

            Assert.Equal(325, file.Upgrader.GetCurrentDbVersion());
            // 217 is the 216 applied upgrades plus the one row that the version 69 script already
            // holds.
            Assert.Equal(217L, file.Scalar("SELECT COUNT(*) FROM DbVersionInfo"));
            // 70's Administrator, 71's eight roles and 311's Field, all built in; 308 numbers Field by its id.
            Assert.Equal("Administrator:1,Accountant/Bookkeeper:1,Sales:1,Purchases:1,Payroll:1,Time Billing:1,Inventory management:1,Banking:1,Cards:1,Field:1",
                file.Scalar("SELECT group_concat(Name || ':' || IsSystem) FROM (SELECT Name, IsSystem FROM Role ORDER BY RecordID)"));
            Assert.Equal(10L, file.Scalar("SELECT SystemRoleEnum FROM Role WHERE Name = 'Field'"));
            // 286: a draft stored without its date gets the current date and time.
            file.Execute("INSERT INTO DraftEntity (Type) VALUES (1)");
            // datetime() returns NULL for text it cannot parse, so a non-null result means the
            // filled-in value is a real date and time.
            Assert.Equal(1L, file.Scalar("SELECT COUNT(*) FROM DraftEntity WHERE datetime(DateOccurred) IS NOT NULL"));
        }

        [Fact]
        public void GetCurrentDbVersion_reports_the_highest_recorded_version()
        {
            using var file = new CompanyFile("CompanyFile_v315.sql");

            Assert.Equal(315, file.Upgrader.GetCurrentDbVersion());
        }

        [Fact]
        public void Upgrade_reaches_the_newest_version_and_leaves_its_schema()
        {
            using var file = new CompanyFile("CompanyFile_v315.sql");

            file.Upgrader.Upgrade();

            Assert.Equal(325, file.Upgrader.GetCurrentDbVersion());
            // Ten rows for ten numbers means every version from 316 through 325 was applied and
            // recorded.
            Assert.Equal(10L, file.Scalar("SELECT COUNT(*) FROM DbVersionInfo WHERE Version BETWEEN 316 AND 325"));
            Assert.Equal(1L, file.Scalar("SELECT PrintOnlinePaymentInvoicePdfAppendix FROM CompanyPreferences"));
            Assert.Equal(0L, file.Scalar("SELECT DueType FROM InvoicePaymentSchedule"));
            Assert.Equal(0L, file.Scalar("SELECT COUNT(*) FROM BankFeedRecordSuggestionDismissal"));
            Assert.Equal(1L, file.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'UQ_BankFeedCategorySuggestionDismissal_BankFeedTransactionId_AccountId'"));
            Assert.Equal(1L, file.Scalar("SELECT COUNT(*) FROM pragma_table_info('BankFeedTransaction') WHERE name = 'TransactionCreatedAt'"));
        }

        [Fact]
        public void Upgrade_to_a_version_stops_there()
        {
            using var file = new CompanyFile("CompanyFile_v315.sql");

            file.Upgrader.Upgrade(320);

            Assert.Equal(320, file.Upgrader.GetCurrentDbVersion());
            // DueType is missing at 320, so an upgrade from 321 to 325 adds it; this shows that
            // nothing past the target ran.
            Assert.Equal(0L, file.Scalar("SELECT COUNT(*) FROM pragma_table_info('InvoicePaymentSchedule') WHERE name = 'DueType'"));
        }

        [Fact]
        public void Upgrade_to_a_version_below_the_current_one_changes_nothing()
        {
            using var file = new CompanyFile("CompanyFile_v315.sql");

            // A target below 315 is not an error; the upgrader simply applies nothing.
            file.Upgrader.Upgrade(300);

            Assert.Equal(315, file.Upgrader.GetCurrentDbVersion());
            // 246 is the version 315 script's own row count, so no version rows were added or
            // removed.
            Assert.Equal(246L, file.Scalar("SELECT COUNT(*) FROM DbVersionInfo"));
        }
    }
}
