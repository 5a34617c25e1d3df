using System;
using Xunit;

namespace Huxley.DataUpgrader.Tests
{
    /// <summary>Values that the upgrades' data steps compute from the version 69 file's rows, or from rows a test adds just before the step.</summary>
    public class DataStepTests
    {
        [Fact]
        public void Payroll_steps_set_register_months_and_activity_and_category_reporting()
        {
            using var file = CompanyFile.At69();

            // Runs every upgrade above the file's current version, up to and including 98.
            file.Upgrader.Upgrade(98);
            // 96: months within each register; 98: the July pay (period 1) replaces its register's activity, unbacked periods go to 0.
            Assert.Equal("0,1,2,0,1", file.Scalar("SELECT group_concat(Month) FROM (SELECT Month FROM EmployeePayrollCategoryRegister ORDER BY RecordID)"));
            Assert.Equal("150,0,0,0,0", file.Scalar("SELECT group_concat(Activity) FROM (SELECT Activity FROM EmployeePayrollCategoryRegister ORDER BY RecordID)"));

            file.Upgrader.Upgrade(160);
            // 148, 151: tax is PAYG withholding (2), wages stay 0; 157, 160: super after tax and redundancy super are
            // "not reportable" as 157 and 160 number it (1000), super guarantee is 23.
            Assert.Equal("0,2,1000,23,1000", file.Scalar("SELECT group_concat(StpCategory) FROM (SELECT StpCategory FROM PayrollCategory WHERE RecordID <= 5 ORDER BY RecordID)"));
            // 143: a file with payment summary fields gets the field of exempt fringe benefits, shown fifth.
            Assert.Equal("Gross Payments:1,Exempt Reportable Fringe Benefit:5", file.Scalar("SELECT group_concat(Name || ':' || DisplayOrder) FROM (SELECT * FROM ReportablePaymentSummaryField ORDER BY RecordID)"));

            file.Upgrader.Upgrade(266);
            // Row 6 is left NULL rather than 0, so it is compared with DBNull and not with a
            // number.
            Assert.Equal(DBNull.Value, file.Scalar("SELECT PrintOnPayAdvice FROM PayrollCategory WHERE RecordID = 6"));
            Assert.Equal(1L, file.Scalar("SELECT PrintOnPayAdvice FROM PayrollCategory WHERE RecordID = 1"));
        }

        [Fact]
        public void Identifier_steps_reseed_identities_split_shared_sequence_numbers_and_write_last_references()
        {
            using var file = CompanyFile.At69();

            file.Upgrader.Upgrade(83);
            // This is set after 83 so that 84, the next upgrade, finds the identity at 1, behind
            // the highest id of 7.
            file.Execute("UPDATE sqlite_sequence SET seq = 1 WHERE name = 'PayRunTimesheetSelection'");
            file.Upgrader.Upgrade(190);

            // 84: an identity behind the table's highest id (7) is reseeded to follow it.
            Assert.Equal(7L, file.Scalar("SELECT seq FROM sqlite_sequence WHERE name = 'PayRunTimesheetSelection'"));
            // 105: the later of two sequences that share a number gets a copy of its own.
            Assert.Equal(2L, file.Scalar("SELECT SequenceNumberId FROM IdentifierSequence WHERE RecordID = 2"));
            // The copy carries the shared last number, 42, which 190 then formats for both
            // sequences.
            Assert.Equal(42L, file.Scalar("SELECT LastNumber FROM SequenceNumber WHERE RecordID = 2"));
            // 190: prefix and last number in the sequence's format.
            Assert.Equal("IV00000042", file.Scalar("SELECT LastReferenceId FROM SequenceNumber WHERE RecordID = 1"));
            // 42 is padded with zeros to eight digits after the two-letter prefix.
            Assert.Equal("CR00000042", file.Scalar("SELECT LastReferenceId FROM SequenceNumber WHERE RecordID = 2"));
        }

        [Fact]
        public void Ledger_steps_restore_adjustment_lines_and_compute_balances_and_unit_amounts()
        {
            using var file = CompanyFile.At69();

            file.Upgrader.Upgrade(84);
            // These go in after 84 and before 85. Row 1 uses the default tax code and row 2 does
            // not, so 85 clears the tax code only on row 1.
            file.Execute(@"INSERT INTO BankFeedRuleAllocation (RecordID, BankFeedRuleId, AccountId, TaxCodeId, TaxInclusive, AllocationType, AllocationValue, LineNumber, UseDefaultTaxCode)
                VALUES (1, 1, 4, 5, 0, 0, 100, 1, 1), (2, 1, 4, 6, 0, 0, 100, 2, 0);");
            file.Upgrader.Upgrade(132);
            // 85: an allocation on the default tax code keeps no tax code of its own.
            Assert.Equal("1:-,2:6", file.Scalar("SELECT group_concat(RecordID || ':' || ifnull(TaxCodeId, '-')) FROM (SELECT * FROM BankFeedRuleAllocation ORDER BY RecordID)"));
            // 110: the inventoried item's line takes location 1, the other line none.
            Assert.Equal("1:1,2:-", file.Scalar("SELECT group_concat(RecordID || ':' || ifnull(LocationId, '-')) FROM (SELECT * FROM SaleOrderLine ORDER BY RecordID)"));
            // 132: the rollback's lines, debit and credit flipped, on the adjustment that lost them.
            Assert.Equal("3:500:0,4:500:1", file.Scalar("SELECT group_concat(AccountId || ':' || Amount || ':' || IsCredit) FROM (SELECT * FROM BusinessEventLine WHERE ParentBusinessEventId = 10 ORDER BY LineNumber)"));

            file.Upgrader.Upgrade(163);
            // These rows go in after 163 so that 164 computes from them. The card's preset 999
            // must be replaced, not added to.
            file.Execute(@"INSERT INTO CompanyDefaultAccount (AccountIndex, AccountRecordId) VALUES (7, 1), (13, 2);
                INSERT INTO CardBalanceForeign (CardId, ForeignCurrencyId, CurrentBalanceForeign) VALUES (20, 2, 999);
                INSERT INTO AccountBalanceForeign (AccountId, ForeignCurrencyId, CurrentBalanceForeign) VALUES (1, 2, 0);
                INSERT INTO BusinessEvent (CardId, AccountId, ForeignCurrencyId, Type, CachedAmount, AppliedAmount, CachedAmountForeign, AppliedAmountForeign)
                    VALUES (20, 1, 2, 6, 300, 100, 200, 50), (20, 1, 2, 1, 70, 0, 70, 0);
                INSERT INTO JournalTransaction (RecordID, ForeignCurrencyId, DateOccurred, UserId, SessionId, AuditDateOccurred, AuditOperationType, RowIntegrity)
                    VALUES (40, 2, '2014-08-01T00:00:00', 1, '00000000-0000-0000-0000-000000000001', '2014-08-01T00:00:00', 1, x'00');
                INSERT INTO JournalLine (JournalTransactionRecordId, AccountRecordId, Amount, AmountForeign, IsCredit) VALUES (40, 1, 300, 200, 0), (40, 1, 20, 10, 1);");
            file.Upgrader.Upgrade(164);
            // 164: a sale's open amounts make the card's balances; the receivables account's debits less credits its local balance.
            Assert.Equal(200m, Convert.ToDecimal(file.Scalar("SELECT CurrentBalanceLocal FROM CardBalanceForeign")));
            // The sale's 200 foreign less its 50 applied. The type 1 event's 70 is not counted, or
            // the result would be 220.
            Assert.Equal(150m, Convert.ToDecimal(file.Scalar("SELECT CurrentBalanceForeign FROM CardBalanceForeign")));
            // Account 1's journal lines: the 300 debit less the 20 credit.
            Assert.Equal(280m, Convert.ToDecimal(file.Scalar("SELECT CurrentBalanceLocal FROM AccountBalanceForeign")));

            file.Upgrader.Upgrade(168);
            // 165: identifiers of account type and four-digit number.
            Assert.Equal("3-3800", file.Scalar("SELECT Identifier FROM Account WHERE RecordID = 3"));
            // Both lines share tax transaction 1. The type 1 component brings amount plus tax to
            // 110, and the type 5 component's 4 does not count.
            file.Execute(@"INSERT INTO SaleOrder (RecordID, CachedTaxAmount, CachedAmountForeign, CachedTaxAmountForeign, LastModified) VALUES (50, 10, 0, 0, '2020-01-01T00:00:00');
                INSERT INTO SaleOrderLine (ParentSaleOrderId, Type, TaxTransactionId, Amount, UnitAmount, UnitAmountInclusive, UnitCount, PercentDiscount)
                    VALUES (50, 8, 1, 100, 50, 0, 2, 0), (50, 8, 1, 100, 50, 0, 4, 50);
                INSERT INTO TaxTransactionComponent (TaxTransactionId, Amount, CalculatedTaxAmount, Type, AmountForeign, ThresholdForeign, TaxBasisAmountForeign, CalculatedTaxAmountForeign)
                    VALUES (1, 10, 10, 1, 0, 0, 0, 0), (1, 4, 4, 5, 0, 0, 0, 0);");
            file.Upgrader.Upgrade(169);
            // 169: (amount + tax, less post-event components) / units / (1 - discount).
            Assert.Equal("55,55", file.Scalar("SELECT group_concat(UnitAmountInclusive) FROM (SELECT UnitAmountInclusive FROM SaleOrderLine ORDER BY RecordID)"));

            file.Upgrader.Upgrade(192);
            // Account 4 gets 2 + 3 = 5 units. Excluding ARL forms lets 198 remove the GST
            // accounts. Register row 9 repeats an account and month already present, so 238
            // removes it.
            file.Execute(@"INSERT INTO JournalLine (JournalTransactionRecordId, AccountRecordId, Amount, AmountForeign, IsCredit, UnitCount) VALUES (1, 4, 10, 0, 0, 2), (1, 4, 20, 0, 0, 3);
                UPDATE CompanySettings SET ExcludeARLForms = 1;
                INSERT INTO AccountRegister (RecordID, Year, Month, AccountId) VALUES (9, 2014, 6, 4);");
            file.Upgrader.Upgrade(238);
            // 193: August's units on the expense account roll up to its header account's register too.
            Assert.Equal("4:5,8:5", file.Scalar("SELECT group_concat(AccountId || ':' || UnitCount) FROM (SELECT * FROM AccountRegister WHERE UnitCount IS NOT NULL ORDER BY RecordID)"));
            // 196: the quote that a sale was made from is accepted, the other stays open.
            Assert.Equal("3,1", file.Scalar("SELECT group_concat(Status) FROM (SELECT Status FROM SaleQuote ORDER BY RecordID)"));
            // 198: in New Zealand, excluding ARL forms, unused GST Collected and Paid go with their rows; GOI leaves the GST return.
            Assert.Equal("GST Balance", file.Scalar("SELECT group_concat(AccountName) FROM Account WHERE AccountName LIKE 'GST%'"));
            // Only GST Balance, account 7, keeps budget and balance rows.
            Assert.Equal("7,7", file.Scalar("SELECT group_concat(AccountId) FROM (SELECT AccountId FROM AccountBudget UNION ALL SELECT AccountId FROM AccountBalance)"));
            Assert.Equal("GOI:0,GST:1", file.Scalar("SELECT group_concat(Code || ':' || IncludeInGstReturn) FROM (SELECT * FROM TaxCode ORDER BY RecordID)"));
            // 238: of the register rows for one account and month, all but the first go; 198 took account 6's.
            Assert.Equal("1,2,4,5", file.Scalar("SELECT group_concat(RecordID) FROM (SELECT RecordID FROM AccountRegister ORDER BY RecordID)"));

            file.Upgrader.Upgrade(289);
            file.Execute(@"INSERT INTO BusinessEvent (RecordID, Type, TransactionSource, CustomerPaymentId) VALUES (70, 6, 3, NULL), (71, 4, NULL, 70), (72, 6, 7, NULL), (73, 5, NULL, NULL);
                INSERT INTO BusinessEventLine (ParentBusinessEventId, Type, OriginalEventId) VALUES (73, 55, 72);");
            // Event 71 is a payment and takes source 3 from customer payment 70. Event 73 takes
            // source 7 from event 72, the original event on its type 55 line.
            file.Upgrader.Upgrade(290);
            // 290: a payment takes its customer payment's transaction source, a deposit its original event's.
            Assert.Equal("71:3,73:7", file.Scalar("SELECT group_concat(RecordID || ':' || TransactionSource) FROM (SELECT * FROM BusinessEvent WHERE RecordID IN (71, 73) ORDER BY RecordID)"));
        }

        [Fact]
        public void Gst_step_keeps_the_accounts_whose_balance_is_below_zero()
        {
            using var file = CompanyFile.At69();

            file.Upgrader.Upgrade(192);
            // A balance of -50 is not nil, unlike the zero balances of the other test, so 198 must
            // keep the accounts.
            file.Execute("UPDATE CompanySettings SET ExcludeARLForms = 1; UPDATE AccountBalance SET CurrentBalance = -50 WHERE AccountId = 6");
            file.Upgrader.Upgrade(198);
            // 198: GST Paid's balance is not nil, so GST Collected and Paid stay, with their rows.
            Assert.Equal("GST Collected,GST Paid,GST Balance", file.Scalar("SELECT group_concat(AccountName) FROM (SELECT AccountName FROM Account WHERE AccountName LIKE 'GST%' ORDER BY RecordID)"));
            Assert.Equal("5,6,7", file.Scalar("SELECT group_concat(AccountId) FROM (SELECT AccountId FROM AccountBalance ORDER BY RecordID)"));
        }

        [Fact]
        public void Settings_steps_set_help_super_funds_form_settings_e_invoice_events_and_linked_accounts()
        {
            using var file = CompanyFile.At69();

            file.Upgrader.Upgrade(122);
            // These are set after 122 so that 123 sees them. Only fund 1 has a product name, so
            // only fund 1 becomes a paying fund.
            file.Execute("UPDATE SuperannuationFund SET SuperProductName = 'Good Super' WHERE RecordID = 1; UPDATE CompanySettings SET SuperStatus = 20");
            file.Upgrader.Upgrade(123);
            // 103: internet help for every user; 123: with the file registered for super, funds with a product pay super.
            Assert.Equal(2L, file.Scalar("SELECT COUNT(*) FROM UserPreferences WHERE UseInternetHelp = 1"));
            Assert.Equal("1,0", file.Scalar("SELECT group_concat(IsPaySuperFund) FROM (SELECT IsPaySuperFund FROM SuperannuationFund ORDER BY RecordID)"));
            // 115: a default form for each of the 28 form types.
            Assert.Equal(28L, file.Scalar("SELECT COUNT(DISTINCT FormType) FROM CompanyDefaultForm"));
            Assert.Equal("Plain Paper Receipt", file.Scalar("SELECT FormName FROM CompanyDefaultForm WHERE FormType = 22"));

            file.Upgrader.Upgrade(205);
            // These rows go in after 205 so that 206 and 264 find them. Event 11's flag is NULL,
            // so it gets no e-invoice event.
            file.Execute(@"INSERT INTO BankingDetails (RecordID, BankName, BankNumber, AccountName, AccountNumber) VALUES (1, 'Westpac', '030104', 'Acme Ltd', '0012345');
                INSERT INTO FormPaymentSettings (RecordID, EnableDirectDeposit, EnableMail, BankingDetailsId) VALUES (1, 1, 0, 1);
                INSERT INTO FormTemplateSettings (RecordID, BusinessDetailsOptions, FeatureColour, HeaderTextColour, LogoPlacementLeft, LogoSize, TemplateName, UseAddressEnvelopePosition, HeaderBusinessStyle)
                    VALUES (1, 'Name,Phone', '#00AA00', '#FFFFFF', 1, 2, 'Plain', 0, 'Bold');
                INSERT INTO EventProperty (Name, ValueBool, BusinessEventId) VALUES ('SentAsEInvoice', NULL, 11);");
            file.Upgrader.Upgrade(276);
            // 206: the form's bank details are copied onto it, and its link to them cleared.
            Assert.Equal("Westpac|030104|Acme Ltd|0012345|-", file.Scalar("SELECT BankName || '|' || BankNumber || '|' || AccountName || '|' || AccountNumber || '|' || ifnull(BankingDetailsId, '-') FROM FormPaymentSettings"));
            // 264: the template's settings as one JSON configuration.
            Assert.Equal("{\"BusinessDetailsOptions\":[\"Name\",\"Phone\"],\"FeatureColour\":\"#00AA00\",\"HeaderBusinessStyle\":\"Bold\",\"HeaderTextColour\":\"#FFFFFF\",\"LogoPlacementLeft\":true,\"LogoSize\":2,\"UseAddressEnvelopePosition\":false,\"CompanyImageId\":null}",
                file.Scalar("SELECT Configuration FROM FormTemplateSettings"));
            // 214, 218: one e-invoice event for the event sent as an e-invoice, none for the one whose flag is unset.
            Assert.Equal("10", file.Scalar("SELECT group_concat(BusinessEventId) FROM EInvoiceEvent WHERE StatusCode = 'INTRNL_SENT_AS_EINVOICE'"));
            // 276: the three equity and bank linked accounts, in the order of its steps.
            Assert.Equal("40,41,42", file.Scalar("SELECT group_concat(AccountIndex) FROM (SELECT AccountIndex FROM CompanyDefaultAccount WHERE AccountIndex >= 40 ORDER BY RecordID)"));
        }
    }
}
