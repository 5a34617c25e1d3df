-- A company file at version 69: the tables and columns that upgrades 70 to 325 touch before they
-- make them (among them those of the versions this library lacks), and a few rows for each data step.
CREATE TABLE DbVersionInfo (Version INTEGER NOT NULL, AppliedOn DATETIME, Description TEXT);
CREATE UNIQUE INDEX UC_Version ON DbVersionInfo (Version);
INSERT INTO DbVersionInfo (Version, AppliedOn, Description) VALUES (69, '2015-01-01T00:00:00', 'V69');

-- The tables, with the columns that upgrades 70 to 325 read or change before they make them.
CREATE TABLE [Account] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ForeignCurrencyId] INTEGER, [ConversionOpeningBalanceForeign] NUMERIC, [AcctType] INTEGER, [AccountNumber] INTEGER, [ParentPtr] INTEGER, [AccountName] TEXT);
CREATE TABLE [AccountBalance] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ForeignCurrencyId] INTEGER, [CurrentBalanceForeign] NUMERIC, [AccountId] INTEGER, [CurrentBalance] NUMERIC);
CREATE TABLE [AccountBankDetail] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [AccountBudget] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ForeignCurrencyId] INTEGER, [AccountId] INTEGER, [Amount] NUMERIC);
CREATE TABLE [AccountRegister] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Year] INTEGER, [Month] INTEGER, [AccountId] INTEGER, [Activity] NUMERIC, [Adjustment] NUMERIC);
CREATE TABLE [AccountingProperties] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [Activity] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [ActivitySlip] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ActivityId] INTEGER, [Date] DATETIME, [ProviderCardId] INTEGER, [Identifier] TEXT);
CREATE TABLE [Address] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Email] TEXT);
CREATE TABLE [BankingDetails] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [BankNumber] TEXT, [AccountName] TEXT, [AccountNumber] TEXT);
CREATE TABLE [BusinessEvent] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [DateOccurred] DATETIME, [CardId] INTEGER, [PurchaseOrigin] INTEGER, [Type] INTEGER, [CachedAmount] NUMERIC, [CachedTaxAmount] NUMERIC, [Description] TEXT, [Memo] TEXT, [CachedAmountForeign] NUMERIC, [CachedTaxAmountForeign] NUMERIC, [AllocatedAmountForeign] NUMERIC, [AllocatedAmount] NUMERIC, [AppliedAmountForeign] NUMERIC, [AppliedAmount] NUMERIC, [ReferenceForCard] TEXT, [ForeignCurrencyId] INTEGER, [SourceSaleOrderId] INTEGER, [ReversalBusinessEventId] INTEGER, [AccountId] INTEGER, [CurrencyExchangeRate] NUMERIC, [Comment] TEXT, [SourceSaleQuoteId] INTEGER);
CREATE TABLE [BusinessEventLine] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ParentBusinessEventId] INTEGER, [AccountId] INTEGER, [Amount] NUMERIC, [UnitAmount] NUMERIC, [UnitAmountInclusive] TEXT, [UnitCount] NUMERIC, [TaxTransactionId] INTEGER, [PercentDiscount] NUMERIC, [Type] INTEGER, [IsCredit] BIT, [LineNumber] INTEGER, [Description] TEXT, [OriginalEventId] INTEGER);
CREATE TABLE [BusinessEventLineTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Description] TEXT);
CREATE TABLE [BusinessEventTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Comment] TEXT);
CREATE TABLE [Card] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Name] TEXT, [Name2] TEXT, [CardType] INTEGER, [ForeignCurrencyId] INTEGER);
CREATE TABLE [CardAddress] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AddressRecordId] INTEGER);
CREATE TABLE [CardBalanceAndHistory] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CurrentBalanceForeign] NUMERIC, [HistoryHighestTransactionAmountForeign] NUMERIC, [HistoryHighestBalanceForeign] NUMERIC);
CREATE TABLE [Category] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [Comment] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Description] TEXT);
CREATE TABLE [CompanyDefaultAccount] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AccountRecordId] INTEGER, [AccountIndex] INTEGER, [IsNeeded] BIT, [DefaultAccountId] INTEGER, [AccountId] INTEGER, [IsAutoGenerateCostOfSales] BIT);
CREATE TABLE [CompanyInfo] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Address] TEXT);
CREATE TABLE [CompanyPreferences] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [CompanyProperty] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Name] TEXT, [Type] INTEGER, [ValueBool] BIT);
CREATE TABLE [CompanySettings] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [Currency] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CurrencyFormatCode] TEXT, [CurrencyFormatName] TEXT, [CurrencyFormatSymbol] INTEGER, [CurrencyFormatPositionOfCurrencySymbol] INTEGER, [CurrencyFormatNegativeNumberFormat] INTEGER, [CurrencyFormatDecimalSymbol] INTEGER, [CurrencyFormatDisplayLeadingZeros] INTEGER, [CurrencyFormatNumberOfDigitsAfterDecimal] INTEGER, [CurrencyFormatDigitGroupingSymbol] INTEGER, [CurrencyFormatNumberOfDigitsInGroup] INTEGER, [ExchangeRate] NUMERIC, [AssetAccountForTrackingReceivables] TEXT, [BankAccountForCustomerReceipts] TEXT, [IncomeAccountForChargingFreight] TEXT, [LiabilityAccountForTakingDeposits] TEXT, [ExpenseAccountForGivingDiscounts] TEXT, [IncomeAccountForTakingLateCharges] TEXT, [LiabilityAccountForTrackingPayables] TEXT, [BankAccountForPayingBills] TEXT, [LiabilityAccountForItemReceipts] TEXT, [ExpenseAccountForPayingFreight] TEXT, [AssetAccountForGivingDeposits] TEXT, [ExpenseAccountForTakingDiscounts] TEXT, [ExpenseAccountForPayingLateCharges] TEXT, [IsLocalConversion] BIT);
CREATE TABLE [CustomList] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ListIndex] INTEGER);
CREATE TABLE [CustomerSellingDetails] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CreditLimitForeign] NUMERIC);
CREATE TABLE [ElectronicReportingSpecification] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Version] TEXT, [EffectiveDate] DATETIME, [ElectronicReportingSpecificationDataTemplateId] INTEGER);
CREATE TABLE [EmployeePaymentEventLine] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Type] INTEGER, [PayrollCategoryId] INTEGER, [Amount] NUMERIC, [Hours] NUMERIC, [EmployeePaymentEventId] INTEGER, [EntitlementPayrollCategoryId] INTEGER);
CREATE TABLE [EmployeePaymentSummary] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [PaymentSummarySessionId] INTEGER, [EmployeePayrollDetailsId] INTEGER);
CREATE TABLE [EmployeePaymentTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [EmployeePayrollCategoryRegister] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [EmployeePayrollCategoryRegistersId] INTEGER, [Activity] NUMERIC, [Adjustment] NUMERIC);
CREATE TABLE [EmployeePayrollCategoryRegisters] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [EmployeePayrollDetailsId] INTEGER, [PayrollCategoryId] INTEGER, [Year] INTEGER);
CREATE TABLE [EmployeePayrollDetails] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [EmployeeId] INTEGER, [TerminationDetailsId] INTEGER);
CREATE TABLE [EmployeeTerminationDetails] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [EmploymentClassification] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [EtpDetails] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [EventProperty] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Name] TEXT, [ValueInt] INTEGER, [Type] INTEGER, [BusinessEventId] INTEGER, [ValueBool] BIT);
CREATE TABLE [IdentifierSequence] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [SequenceNumberId] INTEGER, [EventType] INTEGER, [FormatSpecifier] TEXT, [MaxValue] NUMERIC, [Prefix] TEXT, [Type] INTEGER);
CREATE TABLE [InventoriedItem] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ItemId] INTEGER);
CREATE TABLE [InventoryPool] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ItemId] INTEGER, [Quantity] NUMERIC, [IsClosed] BIT);
CREATE TABLE [Item] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ItemDescription] TEXT);
CREATE TABLE [ItemAutoBuild] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [BuiltInventoriedItemId] INTEGER);
CREATE TABLE [Job] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [JobBalance] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [JobId] INTEGER, [AccountId] INTEGER);
CREATE TABLE [JobRegister] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [JournalLine] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Amount] NUMERIC, [IsCredit] BIT, [AmountForeign] NUMERIC, [AccountRecordId] INTEGER, [JournalTransactionRecordId] INTEGER, [ReconciledDate] DATETIME, [Description] TEXT);
CREATE TABLE [JournalTransaction] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CurrencyExchangeRate] NUMERIC, [ForeignCurrencyId] INTEGER, [DateOccurred] DATETIME, [Is13Period] BIT, [BusinessEventId] INTEGER, [Status] INTEGER);
CREATE TABLE [Licence] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ComplianceRegion] INTEGER);
CREATE TABLE [Location] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [PayRunTimesheetSelection] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [PayRunId] INTEGER NOT NULL, [TimesheetId] INTEGER NOT NULL);
CREATE TABLE [PaymentSummarySession] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ElectronicReportingSpecificationId] INTEGER);
CREATE TABLE [PayrollCategory] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Description] TEXT, [Type] INTEGER, [ContributionBasis] INTEGER, [PrintOnPayAdvice] BIT, [IsSystem] BIT);
CREATE TABLE [PayrollSettings] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CurrentYear] INTEGER);
CREATE TABLE [ProcessPayrollEmployeeFilter] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ProcessPayrollId] INTEGER NOT NULL, [EmployeeId] INTEGER NOT NULL);
CREATE TABLE [PurchaseOrder] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CachedAmountForeign] NUMERIC, [CachedTaxAmountForeign] NUMERIC, [AllocatedAmountForeign] NUMERIC, [AllocatedAmount] NUMERIC, [CurrencyExchangeRate] NUMERIC, [Comment] TEXT);
CREATE TABLE [PurchaseOrderLine] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [LocationId] INTEGER, [ItemId] INTEGER, [AmountForeign] NUMERIC, [Amount] NUMERIC, [Description] TEXT);
CREATE TABLE [PurchaseOrderLineTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Amount] NUMERIC, [UnitAmountForeign] NUMERIC, [UnitAmount] NUMERIC, [Description] TEXT);
CREATE TABLE [PurchaseOrderTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Comment] TEXT);
CREATE TABLE [PurchaseQuote] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CachedAmountForeign] NUMERIC, [CachedTaxAmountForeign] NUMERIC, [CurrencyExchangeRate] NUMERIC, [Comment] TEXT);
CREATE TABLE [PurchaseQuoteLine] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Amount] NUMERIC, [Description] TEXT);
CREATE TABLE [PurchaseQuoteLineTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Amount] NUMERIC, [Description] TEXT);
CREATE TABLE [PurchaseQuoteTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Comment] TEXT);
CREATE TABLE [PurchasedItem] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [ReportableEmployeePaymentSummaryField] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Amount] NUMERIC, [GeneratedAmount] NUMERIC, [Description] TEXT, [EmployeePaymentSummaryId] INTEGER);
CREATE TABLE [ReportablePaymentSummaryField] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Version] INTEGER, [Name] TEXT, [DisplayOrder] INTEGER);
CREATE TABLE [SaleOrder] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [DateOccurred] DATETIME, [Status] INTEGER, [CachedAmountForeign] NUMERIC, [CachedTaxAmountForeign] NUMERIC, [AllocatedAmountForeign] NUMERIC, [AllocatedAmount] NUMERIC, [ForeignCurrencyId] INTEGER, [CachedTaxAmount] NUMERIC, [CurrencyExchangeRate] NUMERIC, [Comment] TEXT);
CREATE TABLE [SaleOrderLine] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ParentSaleOrderId] INTEGER, [LocationId] INTEGER, [ItemId] INTEGER, [UnitAmountForeign] NUMERIC, [UnitAmount] NUMERIC, [Amount] NUMERIC, [UnitAmountInclusive] TEXT, [UnitCount] NUMERIC, [TaxTransactionId] INTEGER, [PercentDiscount] NUMERIC, [Type] INTEGER, [Description] TEXT);
CREATE TABLE [SaleOrderLineTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Amount] NUMERIC, [UnitAmountForeign] NUMERIC, [UnitAmount] NUMERIC, [Description] TEXT);
CREATE TABLE [SaleOrderProperty] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [SaleOrderId] INTEGER);
CREATE TABLE [SaleOrderTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Comment] TEXT);
CREATE TABLE [SaleQuote] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [DateOccurred] DATETIME, [Status] INTEGER, [CachedAmountForeign] NUMERIC, [CachedTaxAmountForeign] NUMERIC, [CurrencyExchangeRate] NUMERIC, [Comment] TEXT);
CREATE TABLE [SaleQuoteLine] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [ParentSaleQuoteId] INTEGER, [UnitAmountForeign] NUMERIC, [UnitAmount] NUMERIC, [Description] TEXT);
CREATE TABLE [SaleQuoteLineTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Amount] NUMERIC, [UnitAmountForeign] NUMERIC, [UnitAmount] NUMERIC, [Description] TEXT);
CREATE TABLE [SaleQuoteProperty] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [SaleQuoteId] INTEGER);
CREATE TABLE [SaleQuoteTemplate] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [Comment] TEXT);
CREATE TABLE [SequenceNumber] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [LastNumber] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [SuperannuationFund] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [SupplierBuyingDetails] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [CreditLimitForeign] NUMERIC, [SupplierId] INTEGER);
CREATE TABLE [SupplierPaymentDetails] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [RemittanceMethod] INTEGER);
CREATE TABLE [TaxCode] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Rate] NUMERIC, [Code] TEXT, [TaxCodeType] INTEGER, [IncludeInGstReturn] BIT);
CREATE TABLE [TaxCodeCollectedAccount] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [TaxCodeId] INTEGER, [AccountRecordId] INTEGER);
CREATE TABLE [TaxCodePaidAccount] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [TaxCodeId] INTEGER, [AccountRecordId] INTEGER);
CREATE TABLE [TaxTable] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [TaxTransactionComponent] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [AmountForeign] NUMERIC, [ThresholdForeign] NUMERIC, [TaxBasisAmountForeign] NUMERIC, [CalculatedTaxAmountForeign] NUMERIC, [TaxTransactionId] INTEGER, [Amount] NUMERIC, [CalculatedTaxAmount] NUMERIC, [Type] INTEGER);
CREATE TABLE [TimesheetEntry] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);
CREATE TABLE [User] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [Username] TEXT, [IsInactive] BIT, [IsAdmin] BIT);
CREATE TABLE [UserPreferences] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0, [UseInternetHelp] BIT);
CREATE TABLE [UserProfile] ([RecordID] INTEGER PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0);

-- Rows for the data steps.
-- 70: the administrator gets the Administrator role, and the journal transactions are attributed to it.
INSERT INTO [User] ([RecordID], [Username], [IsInactive], [IsAdmin]) VALUES (1, 'Administrator', 0, 1), (2, 'Clerk', 0, 0);
INSERT INTO [JournalTransaction] ([RecordID], [DateOccurred], [Is13Period], [Status]) VALUES (1, '2014-08-01T00:00:00', 0, 0), (2, '2014-09-01T00:00:00', 0, 0);
-- 84: the payroll tables made anew by 79 keep their ids.
INSERT INTO [PayRunTimesheetSelection] ([Id], [PayRunId], [TimesheetId]) VALUES (3, 1, 1), (7, 1, 2);
INSERT INTO [ProcessPayrollEmployeeFilter] ([Id], [ProcessPayrollId], [EmployeeId]) VALUES (5, 1, 1);
-- 89: ERS 10.0 moves to its effective date and 11.0 comes in for a 2014 payroll year's session.
INSERT INTO [PayrollSettings] ([RecordID], [CurrentYear]) VALUES (1, 2014);
INSERT INTO [ElectronicReportingSpecification] ([RecordID], [Version], [EffectiveDate], [ElectronicReportingSpecificationDataTemplateId]) VALUES (1, '10.0', '2012-01-01T00:00:00', 7);
INSERT INTO [PaymentSummarySession] ([RecordID], [ElectronicReportingSpecificationId]) VALUES (1, 1);
-- 96, 98: register months, counted within each employee's register, and a pay (July: period 1) that the register missed.
INSERT INTO [EmployeePayrollCategoryRegisters] ([RecordID], [EmployeePayrollDetailsId], [PayrollCategoryId], [Year]) VALUES (1, 1, 1, 2014), (2, 1, 2, 2014);
INSERT INTO [EmployeePayrollCategoryRegister] ([RecordID], [EmployeePayrollCategoryRegistersId], [Activity], [Adjustment]) VALUES (1, 1, 100, 0), (2, 1, 200, 0), (3, 1, 300, 0), (4, 2, 10, 0), (5, 2, 20, 0);
-- 103: every user takes help from the internet.
INSERT INTO [UserPreferences] ([RecordID], [UseInternetHelp]) VALUES (1, 0), (2, 0);
-- 105: two identifier sequences share a number; the later one gets a number of its own.
INSERT INTO [SequenceNumber] ([RecordID], [LastNumber]) VALUES (1, 42);
INSERT INTO [IdentifierSequence] ([RecordID], [SequenceNumberId], [EventType], [FormatSpecifier], [MaxValue], [Prefix], [Type]) VALUES (1, 1, 1, '00000000', 99999999, 'IV', 1), (2, 1, 5, '00000000', 99999999, 'CR', 1);
-- 113, 123: super funds, whose product names (made by 100) a test sets before it upgrades on.
INSERT INTO [SuperannuationFund] ([RecordID]) VALUES (1), (2);
INSERT INTO [CompanySettings] ([RecordID]) VALUES (1);
-- 148, 151, 157, 160: payroll categories whose STP categories the upgrades set from their types (wages 2, tax 7,
-- super deduction after tax 9, super expense 10) and contribution bases (redundancy 2, super guarantee 3).
INSERT INTO [PayrollCategory] ([RecordID], [Description], [Type], [ContributionBasis], [IsSystem], [PrintOnPayAdvice]) VALUES
    (1, 'Base Salary', 2, NULL, 1, 1), (2, 'PAYG Withholding', 7, NULL, 1, 1), (3, 'Custom Super', 9, NULL, 0, 1),
    (4, 'Superannuation Guarantee', 10, 3, 1, 1), (5, 'Redundancy Super', 10, 2, 0, 1);
-- 198, 201, 207: a New Zealand (64) file, whose purchased items' standard costs are tax exclusive.
INSERT INTO [Licence] ([RecordID], [ComplianceRegion]) VALUES (1, 64);
INSERT INTO [PurchasedItem] ([RecordID]) VALUES (1);
-- 132: an end of year adjustment that lost its lines gets its rollback's lines, debits and credits flipped.
INSERT INTO [Account] ([RecordID], [AcctType], [AccountNumber]) VALUES (1, 1, 1200), (2, 2, 2100), (3, 3, 3800), (4, 6, 6100);
INSERT INTO [BusinessEvent] ([RecordID], [DateOccurred], [Type], [Description], [Memo], [ReversalBusinessEventId]) VALUES
    (10, '2014-06-30T00:00:00', 1, 'GJ000000', 'End of Year Adjustment', NULL),
    (11, '2014-07-01T00:00:00', 1, 'GJ000000', 'Reversal; End of Year Adjustment', 10);
INSERT INTO [BusinessEventLine] ([RecordID], [ParentBusinessEventId], [AccountId], [Amount], [IsCredit], [LineNumber], [Type]) VALUES
    (1, 11, 3, 500, 1, 1, 1), (2, 11, 4, 500, 0, 2, 1);
-- 238: an account register row met twice; the later one goes.
INSERT INTO [AccountRegister] ([RecordID], [Year], [Month], [AccountId]) VALUES (1, 2014, 6, 4), (2, 2014, 7, 4), (3, 2014, 6, 4);
-- 266: final pay categories of the system no longer print on pay advices.
INSERT INTO [PayrollCategory] ([RecordID], [Description], [Type], [IsSystem], [PrintOnPayAdvice]) VALUES (6, 'FP: Unused AL - ULT', 2, 1, 1);
INSERT INTO [Card] ([RecordID], [Name], [Name2], [CardType]) VALUES (20, 'Smith', 'Jo', 4);
INSERT INTO [EmployeePayrollDetails] ([RecordID], [EmployeeId]) VALUES (1, 20);
INSERT INTO [BusinessEvent] ([RecordID], [DateOccurred], [CardId], [Type]) VALUES (30, '2013-07-15T00:00:00', 20, 9);
INSERT INTO [EmployeePaymentEventLine] ([RecordID], [EmployeePaymentEventId], [PayrollCategoryId], [Type], [Amount], [Hours]) VALUES (1, 30, 1, 1, 150, 8);
-- 214, 218: an event sent as an e-invoice gets its e-invoice event, once.
INSERT INTO [EventProperty] ([RecordID], [Name], [ValueBool], [BusinessEventId]) VALUES (1, 'SentAsEInvoice', 1, 10);
-- 110: a sale line of an inventoried item gets the first location; one of an item not inventoried loses its location.
INSERT INTO [InventoriedItem] ([RecordID], [ItemId]) VALUES (1, 100);
INSERT INTO [SaleOrderLine] ([RecordID], [ParentSaleOrderId], [ItemId], [LocationId]) VALUES (1, 51, 100, NULL), (2, 51, 101, 2);
-- 143: a file with payment summary fields gets the field of exempt fringe benefits.
INSERT INTO [ReportablePaymentSummaryField] ([RecordID], [Version], [Name], [DisplayOrder]) VALUES (1, 1, 'Gross Payments', 1);
-- 193: an expense account under a header account, each with a register row for August 2014.
INSERT INTO [Account] ([RecordID], [AcctType], [AccountNumber], [AccountName]) VALUES (8, 6, 6000, 'Expenses');
UPDATE [Account] SET [ParentPtr] = 8 WHERE [RecordID] = 4;
INSERT INTO [AccountRegister] ([RecordID], [Year], [Month], [AccountId]) VALUES (4, 2014, 8, 4), (5, 2014, 8, 8);
-- 196: the quote that a sale was made from is accepted (3); the other keeps its status.
INSERT INTO [SaleQuote] ([RecordID], [Status], [CachedAmountForeign], [CachedTaxAmountForeign]) VALUES (1, 1, 0, 0), (2, 1, 0, 0);
INSERT INTO [BusinessEvent] ([RecordID], [DateOccurred], [Type], [SourceSaleQuoteId]) VALUES (12, '2014-08-01T00:00:00', 6, 1);
-- 198: GST Collected and GST Paid, unused and with nothing on them, beside GST Balance; GOI counts in the GST return.
INSERT INTO [Account] ([RecordID], [AcctType], [AccountNumber], [AccountName]) VALUES (5, 2, 2310, 'GST Collected'), (6, 2, 2330, 'GST Paid'), (7, 2, 2300, 'GST Balance');
INSERT INTO [AccountBudget] ([RecordID], [AccountId], [Amount]) VALUES (1, 5, 0), (2, 7, 100);
INSERT INTO [AccountBalance] ([RecordID], [AccountId], [CurrentBalance]) VALUES (1, 5, 0), (2, 6, 0), (3, 7, 100);
INSERT INTO [AccountRegister] ([RecordID], [Year], [Month], [AccountId], [Activity], [Adjustment]) VALUES (6, 2014, 8, 6, 0, 0);
INSERT INTO [TaxCode] ([RecordID], [Code], [IncludeInGstReturn]) VALUES (1, 'GOI', 1), (2, 'GST', 1);
