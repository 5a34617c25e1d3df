/*
 * Runs upgrades against a version 69 file, sometimes first moving it to a nearby version or adding
 * schema with raw SQL, then checks the recorded version and the resulting schema or rows. The
 * tests cover dropping an index only when it exists, keeping an index that already exists,
 * skipping SQL Azure-only indexes, updates driven by selected rows, task steps ordered after
 * earlier expressions, and a failed step rolling back its upgrade.
 */
using System;
using Xunit;

namespace Huxley.DataUpgrader.Tests
{
    /// <summary>The fork's members (stubs/), each through an upgrade of src/ that uses it.</summary>
    public class ForkReplacementTests
    {
        [Fact]
        public void IfExists_drops_an_index_that_exists_and_passes_over_those_that_do_not()
        {
            using var file = CompanyFile.At69();
            // This creates the index that upgrade 83 drops, so the drop path runs here; other
            // indexes that 83 names are absent and must be passed over.
            file.Execute("CREATE INDEX [IX_BusinessEvent_Type_RecordID] ON [BusinessEvent] ([Type])");

            file.Upgrader.Upgrade(83);

            // Reaching 83 shows that the upgrade did not stop at the indexes that were missing.
            Assert.Equal(83, file.Upgrader.GetCurrentDbVersion());
            // SQLite returns COUNT as a 64-bit integer, so the expected values are long literals.
            Assert.Equal(0L, file.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'IX_BusinessEvent_Type_RecordID'"));
        }

        [Fact]
        public void IfNotExists_keeps_an_index_that_exists_and_SqlAzureOnly_makes_none_elsewhere()
        {
            using var file = CompanyFile.At69();
            // The file is first brought to 154 so that the index made on the next line sits right
            // before upgrade 155.
            file.Upgrader.Upgrade(154);
            // This definition covers only [Type], so finding the same sql text afterwards shows
            // that 155 kept the index rather than rebuilding it.
            file.Execute("CREATE INDEX [IX_BusinessEvent_Type_CardId_ReferenceForCard_RecordID_WITH_INCLUDES] ON [BusinessEvent] ([Type])");

            file.Upgrader.Upgrade(155);

            Assert.Equal(155, file.Upgrader.GetCurrentDbVersion());
            Assert.Equal("CREATE INDEX [IX_BusinessEvent_Type_CardId_ReferenceForCard_RecordID_WITH_INCLUDES] ON [BusinessEvent] ([Type])",
                file.Scalar("SELECT sql FROM sqlite_master WHERE name = 'IX_BusinessEvent_Type_CardId_ReferenceForCard_RecordID_WITH_INCLUDES'"));
            // No row means the Azure-only index was skipped on SQLite.
            Assert.Equal(0L, file.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'IX_Card_CardType_WITH_INCLUDES'"));
        }

        [Fact]
        public void SelectDataExpressionBuilder_rows_drive_the_ERS_change_of_89()
        {
            using var file = CompanyFile.At69();

            file.Upgrader.Upgrade(89);

            // These rows come from the ERS data changed by 89: one spec's effective date,
            // another's template id, and the session's link to spec 2.
            Assert.Equal("2010-01-01T00:00:00", file.Scalar("SELECT EffectiveDate FROM ElectronicReportingSpecification WHERE Version = '10.0'"));
            Assert.Equal(7L, file.Scalar("SELECT ElectronicReportingSpecificationDataTemplateId FROM ElectronicReportingSpecification WHERE Version = '11.0'"));
            Assert.Equal(2L, file.Scalar("SELECT ElectronicReportingSpecificationId FROM PaymentSummarySession"));
        }

        [Fact]
        public void ExecuteQuery_maps_first_columns_for_the_tax_inclusive_standard_cost_of_201()
        {
            using var file = CompanyFile.At69();

            file.Upgrader.Upgrade(201);

            // Not both ARL forms excluded and pound mode, and a New Zealand licence: standard costs exclude tax.
            Assert.Equal(0L, file.Scalar("SELECT StandardCostTaxInclusive FROM PurchasedItem"));
        }

        [Fact]
        public void Task_steps_run_with_the_processor_after_the_expressions_issued_before_them()
        {
            // The Administrator role does not exist until upgrade 70 inserts it, so assigning it
            // in a later step only works if the step runs after that insert.
            using var file = CompanyFile.At69();

            file.Upgrader.Upgrade(70);

            // 70 inserts the Administrator role, then its step gives it to the Administrator user.
            Assert.Equal(1L, file.Scalar("SELECT COUNT(*) FROM UserRole JOIN Role ON Role.RecordID = UserRole.RoleId WHERE UserRole.UserId = 1 AND Role.Name = 'Administrator'"));
            Assert.Equal(2L, file.Scalar("SELECT COUNT(*) FROM JournalTransaction WHERE UserId = 1"));
        }

        [Fact]
        public void WithConnection_step_writes_in_the_upgrades_transaction()
        {
            using var file = CompanyFile.At69();
            file.Upgrader.Upgrade(104);
            // The trigger aborts every update to IdentifierSequence, so upgrade 105 fails partway
            // through, after its insert into SequenceNumber.
            file.Execute("CREATE TRIGGER [Refuse] BEFORE UPDATE ON [IdentifierSequence] BEGIN SELECT RAISE(ABORT, 'refused'); END");

            // ThrowsAny accepts any exception type, so the test does not rely on which exception
            // the provider raises.
            Assert.ThrowsAny<Exception>(() => file.Upgrader.Upgrade(105));

            // 105's step had added a sequence number before its update was refused: it is rolled back.
            Assert.Equal(104, file.Upgrader.GetCurrentDbVersion());
            // One row, as at 104, so the sequence number that 105 inserted was rolled back along
            // with the rest of the upgrade.
            Assert.Equal(1L, file.Scalar("SELECT COUNT(*) FROM SequenceNumber"));
        }
    }
}
