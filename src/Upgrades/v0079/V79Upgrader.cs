/*
 * Upgrades the database to schema version 79 through FluentMigrator by adding bank-feed storage.
 * It adds three nullable columns to CompanySettings, creates Bank and the BankFeed tables
 * (accounts, events, transactions, rules with their accounts, allocations and conditions, and a
 * link to journal lines), and adds indexes, some of them on existing payroll and JournalLine
 * tables. AddNewSchema builds the tables and indexes with no foreign keys. ApplyConstraints then
 * ties the new tables to each other and to existing tables through RecordId_Column. Both phases
 * take every table and column name from the constants declared at the top.
 */
using System;
using FluentMigrator;

using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0079
{
    /// <summary>
    /// FluentMigrator orders migrations by this number and records it once applied. It has to stay
    /// unique among the upgraders, and changing it on a database that has already applied 79 would
    /// make the migration run again.
    /// </summary>
    [Migration(79)]
    public class V79Upgrader : VersionUpgrade
    {
        /// <summary>
        /// Settings columns are added to an existing table rather than created with a new one,
        /// which is why all three are declared nullable below.
        /// </summary>
        const string Db_Table_CompanySettings = "CompanySettings";
        const string Db_Column_BankFeedTranslatorId = "BankFeedTranslatorId";
        const string Db_Column_BankFeedLastBalanceId = "BankFeedLastBalanceId";
        const string Db_Column_BankFeedLastRequest = "BankFeedLastRequest";

        /// <summary>
        /// Singular table; it is only indexed here, on its EmployeePayrollCategoryRegistersId
        /// column.
        /// </summary>
        const string Db_Table_EmployeePayrollCategoryRegister = "EmployeePayrollCategoryRegister";
        const string Db_Column_EmployeePayrollCategoryRegister_EmployeePayrollCategoryRegistersId = "EmployeePayrollCategoryRegistersId";

        /// <summary>
        /// Plural table, differing from the one above only by the trailing s; it gets one index per
        /// column listed here.
        /// </summary>
        const string Db_Table_EmployeePayrollCategoryRegisters = "EmployeePayrollCategoryRegisters";
        const string Db_Column_EmployeePayrollCategoryRegisters_EmployeePayrollDetailsId = "EmployeePayrollDetailsId";
        const string Db_Column_EmployeePayrollCategoryRegisters_PayrollCategoryId = "PayrollCategoryId";

        /// <summary>
        /// These two values are used for the JournalLine index and again for the
        /// BankFeedTransaction index. They equal that table's own Amount and IsCredit column names,
        /// so both indexes resolve to real columns.
        /// </summary>
        const string Db_Table_JournalLine = "JournalLine";
        const string Db_Table_JournalLine_Amount = "Amount";
        const string Db_Table_JournalLine_IsCredit = "IsCredit";

        /// <summary>
        /// Existing tables that are neither created nor altered here; they appear only as
        /// foreign-key targets in ApplyConstraints.
        /// </summary>
        const string Db_Table_Account = "Account";
        const string Db_Table_Card = "Card";
        const string Db_Table_Category = "Category";
        const string Db_Table_Job = "Job";
        const string Db_Table_TaxCode = "TaxCode";

        /// <summary>
        /// Bank is new in this version, and BankFeedAccount.BankId points at it.
        /// </summary>
        const string Db_Table_Bank = "Bank";
        const string Db_Column_Bank_Code = "Code";
        const string Db_Column_Bank_Name = "Name";
        const string Db_Column_Bank_IsActive = "IsActive";

        /// <summary>
        /// Apart from the common columns, every column of BankFeedAccount is nullable, so a row can
        /// be stored before any bank details are known.
        /// </summary>
        const string Db_Table_BankFeedAccount = "BankFeedAccount";
        const string Db_Column_BankFeedAccount_AccountId = "AccountId";
        const string Db_Column_BankFeedAccount_BankId = "BankId";
        const string Db_Column_BankFeedAccount_TranslatorAccountId = "TranslatorAccountId";
        const string Db_Column_BankFeedAccount_BankAccountName = "BankAccountName";
        const string Db_Column_BankFeedAccount_BankNumber = "BankNumber";
        const string Db_Column_BankFeedAccount_BankAccountNumber = "BankAccountNumber";
        const string Db_Column_BankFeedAccount_BankAccountType = "BankAccountType";
        const string Db_Column_BankFeedAccount_BankCurrencyCode = "BankCurrencyCode";
        const string Db_Column_BankFeedAccount_BankAccountFieldPartiallyHeld = "BankAccountFieldPartiallyHeld";
        const string Db_Column_BankFeedAccount_RegistrationStatus = "RegistrationStatus";
        const string Db_Column_BankFeedAccount_RegistrationStatusLastUpdate = "RegistrationStatusLastUpdate";

        /// <summary>
        /// Each event belongs to exactly one BankFeedAccount, and each BankFeedTransaction belongs
        /// to exactly one event.
        /// </summary>
        const string Db_Table_BankFeedEvent = "BankFeedEvent";
        const string Db_Column_BankFeedEvent_Type = "Type";
        const string Db_Column_BankFeedEvent_BankFeedAccountId = "BankFeedAccountId";
        const string Db_Column_BankFeedEvent_TranslatorBalanceId = "TranslatorBalanceId";
        const string Db_Column_BankFeedEvent_BalanceDate = "BalanceDate";
        const string Db_Column_BankFeedEvent_BalanceAmount = "BalanceAmount";
        const string Db_Column_BankFeedEvent_AccruedCreditInterest = "AccruedCreditInterest";
        const string Db_Column_BankFeedEvent_AccruedDebitInterest = "AccruedDebitInterest";

        /// <summary>
        /// Link rows pairing a bank-feed transaction with a journal line; both ids are required.
        /// </summary>
        const string Db_Table_BankFeedJournalLine = "BankFeedJournalLine";
        const string Db_Column_BankFeedJournalLine_BankFeedTransactionId = "BankFeedTransactionId";
        const string Db_Column_BankFeedJournalLine_JournalLineId = "JournalLineId";

        /// <summary>
        /// Header row of a rule; its accounts, allocation lines and conditions live in the three
        /// child tables below, each holding a BankFeedRuleId.
        /// </summary>
        const string Db_Table_BankFeedRule = "BankFeedRule";
        const string Db_Column_BankFeedRule_Name = "Name";
        const string Db_Column_BankFeedRule_RuleType = "RuleType";
        const string Db_Column_BankFeedRule_Memo = "Memo";
        const string Db_Column_BankFeedRule_CardId = "CardId";
        const string Db_Column_BankFeedRule_CategoryId = "CategoryId";
        const string Db_Column_BankFeedRule_IsActive = "IsActive";
        const string Db_Column_BankFeedRule_Priority = "Priority";
        const string Db_Column_BankFeedRule_ApplyToAllAccounts = "ApplyToAllAccounts";

        /// <summary>
        /// Accounts a rule is tied to, one row per rule and account pair.
        /// </summary>
        const string Db_Table_BankFeedRuleAccount = "BankFeedRuleAccount";
        const string Db_Column_BankFeedRuleAccount_BankFeedRuleId = "BankFeedRuleId";
        const string Db_Column_BankFeedRuleAccount_AccountId = "AccountId";

        /// <summary>
        /// Allocation lines of a rule, each with an account, tax code, optional job and a typed
        /// value.
        /// </summary>
        const string Db_Table_BankFeedRuleAllocation = "BankFeedRuleAllocation";
        const string Db_Column_BankFeedRuleAllocation_BankFeedRuleId = "BankFeedRuleId";
        const string Db_Column_BankFeedRuleAllocation_AccountId = "AccountId";
        const string Db_Column_BankFeedRuleAllocation_JobId = "JobId";
        const string Db_Column_BankFeedRuleAllocation_TaxCodeId = "TaxCodeId";
        const string Db_Column_BankFeedRuleAllocation_TaxInclusive = "TaxInclusive";
        const string Db_Column_BankFeedRuleAllocation_AllocationType = "AllocationType";
        const string Db_Column_BankFeedRuleAllocation_AllocationValue = "AllocationValue";
        const string Db_Column_BankFeedRuleAllocation_LineNumber = "LineNumber";

        /// <summary>
        /// Conditions of a rule, each a field code, a match code and a text value.
        /// </summary>
        const string Db_Table_BankFeedRuleCondition = "BankFeedRuleCondition";
        const string Db_Column_BankFeedRuleCondition_BankFeedRuleId = "BankFeedRuleId";
        const string Db_Column_BankFeedRuleCondition_CriteriaField = "CriteriaField";
        const string Db_Column_BankFeedRuleCondition_CriteriaMatch = "CriteriaMatch";
        const string Db_Column_BankFeedRuleCondition_CriteriaValue = "CriteriaValue";

        /// <summary>
        /// Transaction rows received under a BankFeedEvent.
        /// </summary>
        const string Db_Table_BankFeedTransaction = "BankFeedTransaction";
        const string Db_Column_BankFeedTransaction_BankFeedEventId = "BankFeedEventId";
        const string Db_Column_BankFeedTransaction_TranslatorTransactionId = "TranslatorTransactionId";
        const string Db_Column_BankFeedTransaction_TransactionCode = "TransactionCode";
        const string Db_Column_BankFeedTransaction_Date = "Date";
        const string Db_Column_BankFeedTransaction_Amount = "Amount";
        const string Db_Column_BankFeedTransaction_IsCredit = "IsCredit";
        const string Db_Column_BankFeedTransaction_OtherParty = "OtherParty";
        const string Db_Column_BankFeedTransaction_Reference = "Reference";
        const string Db_Column_BankFeedTransaction_Analysis = "Analysis";
        const string Db_Column_BankFeedTransaction_Particulars = "Particulars";
        const string Db_Column_BankFeedTransaction_Description = "Description";
        const string Db_Column_BankFeedTransaction_Status = "Status";
        const string Db_Column_BankFeedTransaction_Note = "Note";

        /// <summary>
        /// Declares all new columns, tables and indexes, each index after the table it is built on.
        /// FluentMigrator runs the declared expressions in order, so moving an index above its
        /// Create.Table would make it fail on a missing table.
        /// </summary>
        protected override void AddNewSchema()
        {
            // Only on SQL CE, these two embedded scripts are queued ahead of everything else in
            // this method, so they run before the settings columns and new tables.
            if (IsSqlCe)
            {
                Execute.EmbeddedScript("FixColumnNames_PayRunTimesheetSelection.sqlce");
                Execute.EmbeddedScript("FixColumnNames_ProcessPayrollEmployeeFilter.sqlce");
            }

            // Existing CompanySettings rows get NULL in all three new columns. Declaring one NOT
            // NULL without a default would fail on a table that already has rows.
            // BankFeedLastBalanceId is 64-bit, the same type as BankFeedEvent.TranslatorBalanceId.
            Alter.Table(Db_Table_CompanySettings)
                .AddColumn(Db_Column_BankFeedTranslatorId).AsString(50).Nullable()
                .AddColumn(Db_Column_BankFeedLastBalanceId).AsInt64().Nullable()
                .AddColumn(Db_Column_BankFeedLastRequest).AsDateTime().Nullable();

            // Index names are built with string.Format. For example, this table and column give
            // IX_EmployeePayrollCategoryRegister_EmployeePayrollCategoryRegistersId. A new index
            // with the same table and columns would produce the same name and clash.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_EmployeePayrollCategoryRegister, Db_Column_EmployeePayrollCategoryRegister_EmployeePayrollCategoryRegistersId))
                .OnTable(Db_Table_EmployeePayrollCategoryRegister)
                .OnColumn(Db_Column_EmployeePayrollCategoryRegister_EmployeePayrollCategoryRegistersId).Ascending();

            // Two single-column indexes instead of one composite, so a lookup by either
            // EmployeePayrollDetailsId or PayrollCategoryId alone can seek.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_EmployeePayrollCategoryRegisters, Db_Column_EmployeePayrollCategoryRegisters_EmployeePayrollDetailsId))
                .OnTable(Db_Table_EmployeePayrollCategoryRegisters)
                .OnColumn(Db_Column_EmployeePayrollCategoryRegisters_EmployeePayrollDetailsId).Ascending();

            Create.Index(string.Format("IX_{0}_{1}", Db_Table_EmployeePayrollCategoryRegisters, Db_Column_EmployeePayrollCategoryRegisters_PayrollCategoryId))
                .OnTable(Db_Table_EmployeePayrollCategoryRegisters)
                .OnColumn(Db_Column_EmployeePayrollCategoryRegisters_PayrollCategoryId).Ascending();

            // Composite on the existing JournalLine table, named IX_JournalLine_Amount_IsCredit. A
            // filter on Amount, or on Amount and IsCredit together, can seek on it. IsCredit alone
            // is not the leading column.
            Create.Index(string.Format("IX_{0}_{1}_{2}", Db_Table_JournalLine, Db_Table_JournalLine_Amount, Db_Table_JournalLine_IsCredit))
                .OnTable(Db_Table_JournalLine)
                .OnColumn(Db_Table_JournalLine_Amount).Ascending()
                .OnColumn(Db_Table_JournalLine_IsCredit).Ascending();

            // Code (up to 10 characters), Name and IsActive are all NOT NULL, so each bank row
            // must supply all three besides the columns added by WithCommonColumns.
            Create.Table(Db_Table_Bank)
                .WithCommonColumns()
                .WithColumn(Db_Column_Bank_Code).AsString(10).NotNullable()
                .WithColumn(Db_Column_Bank_Name).AsString(Default_String_Size).NotNullable()
                .WithColumn(Db_Column_Bank_IsActive).AsBoolean().NotNullable();

            // Created without Unique, so the database itself allows two banks with the same Code.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_Bank, Db_Column_Bank_Code))
                .OnTable(Db_Table_Bank)
                .OnColumn(Db_Column_Bank_Code).Ascending();

            // Index on the IsActive flag, named IX_Bank_IsActive.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_Bank, Db_Column_Bank_IsActive))
                .OnTable(Db_Table_Bank)
                .OnColumn(Db_Column_Bank_IsActive).Ascending();

            // AccountId and BankId are nullable. A foreign key is not checked on a NULL column, so
            // a feed account can exist unlinked to a ledger account or bank after ApplyConstraints
            // adds the keys.
            Create.Table(Db_Table_BankFeedAccount)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedAccount_AccountId).AsInt32().Nullable()
                .WithColumn(Db_Column_BankFeedAccount_BankId).AsInt32().Nullable()
                .WithColumn(Db_Column_BankFeedAccount_TranslatorAccountId).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedAccount_BankAccountName).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedAccount_BankNumber).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedAccount_BankAccountNumber).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedAccount_BankAccountType).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedAccount_BankCurrencyCode).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedAccount_BankAccountFieldPartiallyHeld).AsBoolean().Nullable()
                .WithColumn(Db_Column_BankFeedAccount_RegistrationStatus).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedAccount_RegistrationStatusLastUpdate).AsDateTime().Nullable();

            // Both columns become foreign keys in ApplyConstraints. These indexes let joins to
            // Account and Bank, and the reference checks when those rows are deleted, avoid
            // scanning this table.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedAccount, Db_Column_BankFeedAccount_AccountId))
                .OnTable(Db_Table_BankFeedAccount)
                .OnColumn(Db_Column_BankFeedAccount_AccountId).Ascending();

            // Index on BankId, named IX_BankFeedAccount_BankId.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedAccount, Db_Column_BankFeedAccount_BankId))
                .OnTable(Db_Table_BankFeedAccount)
                .OnColumn(Db_Column_BankFeedAccount_BankId).Ascending();

            // Type and BankFeedAccountId are required, and all balance columns may be NULL.
            // Decimal(19, 6) keeps 6 digits after the point and 13 before, so the largest value is
            // 9999999999999.999999.
            Create.Table(Db_Table_BankFeedEvent)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedEvent_Type).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedEvent_BankFeedAccountId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedEvent_TranslatorBalanceId).AsInt64().Nullable()
                .WithColumn(Db_Column_BankFeedEvent_BalanceDate).AsDateTime().Nullable()
                .WithColumn(Db_Column_BankFeedEvent_BalanceAmount).AsDecimal(19, 6).Nullable()
                .WithColumn(Db_Column_BankFeedEvent_AccruedCreditInterest).AsDecimal(19, 6).Nullable()
                .WithColumn(Db_Column_BankFeedEvent_AccruedDebitInterest).AsDecimal(19, 6).Nullable();

            // Index on the event's owning account, backing FK_BankFeedEvent_BankFeedAccount.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedEvent, Db_Column_BankFeedEvent_BankFeedAccountId))
                .OnTable(Db_Table_BankFeedEvent)
                .OnColumn(Db_Column_BankFeedEvent_BankFeedAccountId).Ascending();

            // Name, RuleType, IsActive, Priority and ApplyToAllAccounts are required. Memo, CardId
            // and CategoryId may be NULL, so a rule need not name a card or category.
            Create.Table(Db_Table_BankFeedRule)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedRule_Name).AsString(Default_String_Size).NotNullable()
                .WithColumn(Db_Column_BankFeedRule_RuleType).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRule_Memo).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedRule_CardId).AsInt32().Nullable()
                .WithColumn(Db_Column_BankFeedRule_CategoryId).AsInt32().Nullable()
                .WithColumn(Db_Column_BankFeedRule_IsActive).AsBoolean().NotNullable()
                .WithColumn(Db_Column_BankFeedRule_Priority).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRule_ApplyToAllAccounts).AsBoolean().NotNullable();

            // Indexes on the two nullable columns that become keys to Card and Category.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRule, Db_Column_BankFeedRule_CardId))
                .OnTable(Db_Table_BankFeedRule)
                .OnColumn(Db_Column_BankFeedRule_CardId).Ascending();

            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRule, Db_Column_BankFeedRule_CategoryId))
                .OnTable(Db_Table_BankFeedRule)
                .OnColumn(Db_Column_BankFeedRule_CategoryId).Ascending();

            // Both ids are required. With no unique index on the pair, the database does not stop
            // the same account from being listed twice for one rule.
            Create.Table(Db_Table_BankFeedRuleAccount)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedRuleAccount_BankFeedRuleId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleAccount_AccountId).AsInt32().NotNullable();

            // One index per side of the pair, so rows can be found from the account or from the
            // rule.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRuleAccount, Db_Column_BankFeedRuleAccount_AccountId))
                .OnTable(Db_Table_BankFeedRuleAccount)
                .OnColumn(Db_Column_BankFeedRuleAccount_AccountId).Ascending();

            // Named IX_BankFeedRuleAccount_BankFeedRuleId.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRuleAccount, Db_Column_BankFeedRuleAccount_BankFeedRuleId))
                .OnTable(Db_Table_BankFeedRuleAccount)
                .OnColumn(Db_Column_BankFeedRuleAccount_BankFeedRuleId).Ascending();

            // Only JobId may be NULL; every allocation line needs an account, tax code,
            // tax-inclusive flag, type, value and line number. AllocationValue uses the same
            // decimal(19, 6) as the money columns.
            Create.Table(Db_Table_BankFeedRuleAllocation)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedRuleAllocation_BankFeedRuleId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleAllocation_AccountId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleAllocation_JobId).AsInt32().Nullable()
                .WithColumn(Db_Column_BankFeedRuleAllocation_TaxCodeId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleAllocation_TaxInclusive).AsBoolean().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleAllocation_AllocationType).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleAllocation_AllocationValue).AsDecimal(19, 6).NotNullable()
                .WithColumn(Db_Column_BankFeedRuleAllocation_LineNumber).AsInt32().NotNullable();

            // One index for each of the four id columns, each backing one of the foreign keys
            // added in ApplyConstraints.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRuleAllocation, Db_Column_BankFeedRuleAllocation_AccountId))
                .OnTable(Db_Table_BankFeedRuleAllocation)
                .OnColumn(Db_Column_BankFeedRuleAllocation_AccountId).Ascending();

            // Index on the owning rule's id.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRuleAllocation, Db_Column_BankFeedRuleAllocation_BankFeedRuleId))
                .OnTable(Db_Table_BankFeedRuleAllocation)
                .OnColumn(Db_Column_BankFeedRuleAllocation_BankFeedRuleId).Ascending();

            // JobId is nullable, so this index also holds the NULL entries.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRuleAllocation, Db_Column_BankFeedRuleAllocation_JobId))
                .OnTable(Db_Table_BankFeedRuleAllocation)
                .OnColumn(Db_Column_BankFeedRuleAllocation_JobId).Ascending();

            // Index on TaxCodeId, backing the key named FK_BankFeedRuleAllocation_Tax.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRuleAllocation, Db_Column_BankFeedRuleAllocation_TaxCodeId))
                .OnTable(Db_Table_BankFeedRuleAllocation)
                .OnColumn(Db_Column_BankFeedRuleAllocation_TaxCodeId).Ascending();

            // All four columns are required. CriteriaField and CriteriaMatch are stored as
            // integers, and CriteriaValue as a string of Default_String_Size.
            Create.Table(Db_Table_BankFeedRuleCondition)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedRuleCondition_BankFeedRuleId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleCondition_CriteriaField).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleCondition_CriteriaMatch).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedRuleCondition_CriteriaValue).AsString(Default_String_Size).NotNullable();

            // Index on the owning rule's id.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedRuleCondition, Db_Column_BankFeedRuleCondition_BankFeedRuleId))
                .OnTable(Db_Table_BankFeedRuleCondition)
                .OnColumn(Db_Column_BankFeedRuleCondition_BankFeedRuleId).Ascending();

            // BankFeedEventId, Date, Amount, IsCredit and Status are required. Everything else,
            // including TranslatorTransactionId and TransactionCode, may be NULL.
            Create.Table(Db_Table_BankFeedTransaction)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedTransaction_BankFeedEventId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedTransaction_TranslatorTransactionId).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedTransaction_TransactionCode).AsInt32().Nullable()
                .WithColumn(Db_Column_BankFeedTransaction_Date).AsDateTime().NotNullable()
                .WithColumn(Db_Column_BankFeedTransaction_Amount).AsDecimal(19, 6).NotNullable()
                .WithColumn(Db_Column_BankFeedTransaction_IsCredit).AsBoolean().NotNullable()
                .WithColumn(Db_Column_BankFeedTransaction_OtherParty).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedTransaction_Reference).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedTransaction_Analysis).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedTransaction_Particulars).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedTransaction_Description).AsString(Default_String_Size).Nullable()
                .WithColumn(Db_Column_BankFeedTransaction_Status).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedTransaction_Note).AsString(Default_String_Size).Nullable();

            // The JournalLine constants are used here. Their values, Amount and IsCredit, name
            // this table's own columns, so the index is IX_BankFeedTransaction_Amount_IsCredit,
            // the same shape as the JournalLine index.
            Create.Index(string.Format("IX_{0}_{1}_{2}", Db_Table_BankFeedTransaction, Db_Table_JournalLine_Amount, Db_Table_JournalLine_IsCredit))
                .OnTable(Db_Table_BankFeedTransaction)
                .OnColumn(Db_Table_JournalLine_Amount).Ascending()
                .OnColumn(Db_Table_JournalLine_IsCredit).Ascending();

            // Index on the owning event, backing FK_BankFeedTransaction_BankFeedEvent.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedTransaction, Db_Column_BankFeedTransaction_BankFeedEventId))
                .OnTable(Db_Table_BankFeedTransaction)
                .OnColumn(Db_Column_BankFeedTransaction_BankFeedEventId).Ascending();

            // Index on Date, for filtering or ordering transactions by date.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedTransaction, Db_Column_BankFeedTransaction_Date))
                .OnTable(Db_Table_BankFeedTransaction)
                .OnColumn(Db_Column_BankFeedTransaction_Date).Ascending();

            // Single-column index on Status. The composite below also leads with Status.
            Create.Index(string.Format("IX_{0}_{1}", Db_Table_BankFeedTransaction, Db_Column_BankFeedTransaction_Status))
                .OnTable(Db_Table_BankFeedTransaction)
                .OnColumn(Db_Column_BankFeedTransaction_Status).Ascending();

            // Leads with Status and then TransactionCode, so a filter on both columns can seek on
            // this index. Its name is IX_BankFeedTransaction_Status_TransactionCode.
            Create.Index(string.Format("IX_{0}_{1}_{2}", Db_Table_BankFeedTransaction, Db_Column_BankFeedTransaction_Status, Db_Column_BankFeedTransaction_TransactionCode))
                .OnTable(Db_Table_BankFeedTransaction)
                .OnColumn(Db_Column_BankFeedTransaction_Status).Ascending()
                .OnColumn(Db_Column_BankFeedTransaction_TransactionCode).Ascending();

            // Both ids are required. No unique constraint is placed on the pair, so one
            // transaction may link to several journal lines and one journal line to several
            // transactions.
            Create.Table(Db_Table_BankFeedJournalLine)
                .WithCommonColumns()
                .WithColumn(Db_Column_BankFeedJournalLine_BankFeedTransactionId).AsInt32().NotNullable()
                .WithColumn(Db_Column_BankFeedJournalLine_JournalLineId).AsInt32().NotNullable();

            // The leading column is BankFeedTransactionId, so lookups by transaction can seek on
            // this index. A lookup by JournalLineId alone cannot use it as a leading column.
            Create.Index(string.Format("IX_{0}_{1}_{2}", Db_Table_BankFeedJournalLine, Db_Column_BankFeedJournalLine_BankFeedTransactionId, Db_Column_BankFeedJournalLine_JournalLineId))
                .OnTable(Db_Table_BankFeedJournalLine)
                .OnColumn(Db_Column_BankFeedJournalLine_BankFeedTransactionId).Ascending()
                .OnColumn(Db_Column_BankFeedJournalLine_JournalLineId).Ascending();
        }

        /// <summary>
        /// Nothing in existing rows changes for version 79. The new tables start empty and the new
        /// CompanySettings columns start as NULL.
        /// </summary>
        protected override void AlterData()
        {
        }

        /// <summary>
        /// Adds the foreign keys, named FK_{from}_{to}, for example FK_BankFeedAccount_Account,
        /// each pointing at RecordId_Column of its target. The target tables must exist first, so
        /// this only succeeds after AddNewSchema has created Bank and the BankFeed tables.
        /// </summary>
        protected override void ApplyConstraints()
        {
            // AccountId is nullable, so this key only checks rows where an account is set.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedAccount, Db_Table_Account))
                .FromTable(Db_Table_BankFeedAccount).ForeignColumn(Db_Column_BankFeedAccount_AccountId)
                .ToTable(Db_Table_Account).PrimaryColumn(RecordId_Column);

            // Same rule for BankId: a NULL bank passes, and a set one must match a Bank row.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedAccount, Db_Table_Bank))
                .FromTable(Db_Table_BankFeedAccount).ForeignColumn(Db_Column_BankFeedAccount_BankId)
                .ToTable(Db_Table_Bank).PrimaryColumn(RecordId_Column);

            // BankFeedAccountId is NOT NULL, so every event must point at an existing feed
            // account.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedEvent, Db_Table_BankFeedAccount))
                .FromTable(Db_Table_BankFeedEvent).ForeignColumn(Db_Column_BankFeedEvent_BankFeedAccountId)
                .ToTable(Db_Table_BankFeedAccount).PrimaryColumn(RecordId_Column);

            // No delete rule is set, so a transaction still referenced by link rows cannot be
            // deleted until those rows are removed first.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedJournalLine, Db_Table_BankFeedTransaction))
                .FromTable(Db_Table_BankFeedJournalLine).ForeignColumn(Db_Column_BankFeedJournalLine_BankFeedTransactionId)
                .ToTable(Db_Table_BankFeedTransaction).PrimaryColumn(RecordId_Column);

            // Same for journal lines: a JournalLine row with link rows pointing at it cannot be
            // deleted while they remain.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedJournalLine, Db_Table_JournalLine))
                .FromTable(Db_Table_BankFeedJournalLine).ForeignColumn(Db_Column_BankFeedJournalLine_JournalLineId)
                .ToTable(Db_Table_JournalLine).PrimaryColumn(RecordId_Column);

            // CardId and CategoryId are nullable, so these two keys only check rules that set
            // them.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRule, Db_Table_Card))
                .FromTable(Db_Table_BankFeedRule).ForeignColumn(Db_Column_BankFeedRule_CardId)
                .ToTable(Db_Table_Card).PrimaryColumn(RecordId_Column);

            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRule, Db_Table_Category))
                .FromTable(Db_Table_BankFeedRule).ForeignColumn(Db_Column_BankFeedRule_CategoryId)
                .ToTable(Db_Table_Category).PrimaryColumn(RecordId_Column);

            // Both columns of BankFeedRuleAccount are required, so every row must name an existing
            // account and an existing rule.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRuleAccount, Db_Table_Account))
                .FromTable(Db_Table_BankFeedRuleAccount).ForeignColumn(Db_Column_BankFeedRuleAccount_AccountId)
                .ToTable(Db_Table_Account).PrimaryColumn(RecordId_Column);

            // Deleting a rule that still has account rows fails until those rows are removed.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRuleAccount, Db_Table_BankFeedRule))
                .FromTable(Db_Table_BankFeedRuleAccount).ForeignColumn(Db_Column_BankFeedRuleAccount_BankFeedRuleId)
                .ToTable(Db_Table_BankFeedRule).PrimaryColumn(RecordId_Column);

            // An allocation's required AccountId must match an existing Account row.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRuleAllocation, Db_Table_Account))
                .FromTable(Db_Table_BankFeedRuleAllocation).ForeignColumn(Db_Column_BankFeedRuleAllocation_AccountId)
                .ToTable(Db_Table_Account).PrimaryColumn(RecordId_Column);

            // Deleting a rule that still has allocation rows fails until those rows are removed.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRuleAllocation, Db_Table_BankFeedRule))
                .FromTable(Db_Table_BankFeedRuleAllocation).ForeignColumn(Db_Column_BankFeedRuleAllocation_BankFeedRuleId)
                .ToTable(Db_Table_BankFeedRule).PrimaryColumn(RecordId_Column);

            // JobId is nullable, so allocations without a job pass this key.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRuleAllocation, Db_Table_Job))
                .FromTable(Db_Table_BankFeedRuleAllocation).ForeignColumn(Db_Column_BankFeedRuleAllocation_JobId)
                .ToTable(Db_Table_Job).PrimaryColumn(RecordId_Column);

            // The literal Tax is used instead of the TaxCode table name, so this key is named
            // FK_BankFeedRuleAllocation_Tax. Anything that drops or alters it must use that exact
            // name.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRuleAllocation, "Tax"))
                .FromTable(Db_Table_BankFeedRuleAllocation).ForeignColumn(Db_Column_BankFeedRuleAllocation_TaxCodeId)
                .ToTable(Db_Table_TaxCode).PrimaryColumn(RecordId_Column);

            // Every condition must belong to an existing rule.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedRuleCondition, Db_Table_BankFeedRule))
                .FromTable(Db_Table_BankFeedRuleCondition).ForeignColumn(Db_Column_BankFeedRuleCondition_BankFeedRuleId)
                .ToTable(Db_Table_BankFeedRule).PrimaryColumn(RecordId_Column);

            // Every transaction must belong to an existing event, completing the chain from
            // transaction to event to feed account.
            Create.ForeignKey(string.Format("FK_{0}_{1}", Db_Table_BankFeedTransaction, Db_Table_BankFeedEvent))
                .FromTable(Db_Table_BankFeedTransaction).ForeignColumn(Db_Column_BankFeedTransaction_BankFeedEventId)
                .ToTable(Db_Table_BankFeedEvent).PrimaryColumn(RecordId_Column);
        }

        /// <summary>
        /// No table or column is removed in version 79.
        /// </summary>
        protected override void DropObsoleteSchema()
        {
        }
    }
}
