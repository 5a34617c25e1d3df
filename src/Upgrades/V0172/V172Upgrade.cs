/*
 * Migration 172 reshapes indexes on all databases and, on SQL CE only, foreign keys. AddNewSchema
 * drops and rebuilds the BusinessEvent and EventProperty indexes under their existing names so the
 * new column lists take effect. It then adds a BusinessEventLine index and a JournalTransaction
 * index only if they are missing, and on SQL CE deletes and recreates five foreign keys with a
 * no-action rule. DropObsoleteSchema walks the UnunsedIndices table and index pairs, deleting each
 * index if present, then drops the single-column BusinessEventLine Type index. Wherever a covering
 * column is needed, SQL CE gets it as an extra key column and other databases get it as an
 * included column.
 */
using System;
using System.Data;

using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0172
{
    /// <summary>
    /// Ordered after 171, which dropped IX_JournalTransaction_BusinessEventId. The BusinessEventId
    /// index added here keeps BusinessEventId as its leading key and adds DateOccurred as a second
    /// key.
    /// </summary>
    [Migration(172)]
    public class V172Upgrade : VersionUpgrade
    {
        public const string TableInventoryPool = "InventoryPool";
        public const string TableItem = "Item";
        public const string TableCard = "Card";
        public const string TableCardAddress = "CardAddress";
        public const string TableJournalLine = "JournalLine";
        public const string TableAccount = "Account";
        public const string TableBusinessEvent = "BusinessEvent";
        public const string TableBusinessEventLine = "BusinessEventLine";
        public const string TableEventProperty = "EventProperty";
        public const string TableJournalTransaction = "JournalTransaction";

        public const string ColumnItemId = "ItemId";
        public const string ColumnRecordId = "RecordId";
        public const string ColumnCardRecordId = "CardRecordId";
        public const string ColumnAccountRecordId = "AccountRecordId";
        public const string ColumnDateOccurred = "DateOccurred";
        public const string ColumnType = "Type";
        public const string ColumnCardId = "CardId";
        public const string ColumnName = "Name";
        public const string ColumnValueInt = "ValueInt";
        public const string ColumnBusinessEventId = "BusinessEventId";
        public const string ColumnParentBusinessEventId = "ParentBusinessEventId";
        public const string ColumnIs13Period = "Is13Period";
        public const string ColumnJournalTransactionRecordId = "JournalTransactionRecordId";

        /// <summary>
        /// These foreign key names are used on SQL CE only, where each key is dropped and recreated
        /// under the same name.
        /// </summary>
        public const string ForeignKeyInventoryPoolToItemId = "FK_InventoryPool_Item";
        public const string ForeignKeyCardAddressToCard = "FK_CardAddress_Card";
        public const string ForeignKeyJournalLineToAccount = "FK_JournalLine_Account";
        public const string ForeignKeyJournalTransactionToBusinessEvent = "FK_JournalTransaction_BusinessEvent";
        public const string ForeignKeyJournalLineToJournalTransaction = "FK_JournalLine_JournalTransaction";

        /// <summary>
        /// The two IX_ names are dropped and rebuilt in AddNewSchema. The TX_ names are the new
        /// BusinessEventLine composite index and the single-column index that DropObsoleteSchema
        /// removes.
        /// </summary>
        public const string IndexBusinessEventDateOccurredAndType = "IX_BusinessEvent_DateOccurred_Type";
        public const string IndexEventPropertyNameValueIntType = "IX_EventProperty_Name_ValueInt_Type";
        public const string IndexBusinessEventLineType = "TX_BusinessEventLine_Type";
        public const string IndexBusinessEventLineTypeParentBusinessEventId = "TX_BusinessEventLine_Type_ParentBusinessEventId";
        public const string IndexJournalTransactionBusinessEventIdDateOccurred = "IX_JournalTransaction_BusinessEventId_DateOccurred";

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // Deleting before creating lets the new column list replace any older index under this
            // name. The create below uses IfNotExists and would otherwise skip it.
            Delete.Index(IndexBusinessEventDateOccurredAndType)
                .IfExists()
                .OnTable(TableBusinessEvent);

            // Keys BusinessEvent on DateOccurred then Type. The builder is held in a variable
            // because the platform branch still has to add CardId before the migration runs.
            var dateOccurredTypeIndex = Create.Index(IndexBusinessEventDateOccurredAndType)
                .OnTable(TableBusinessEvent)
                .OnColumn(ColumnDateOccurred).Ascending()
                .OnColumn(ColumnType).Ascending();

            // CardId becomes a third key column on SQL CE and an included column elsewhere. In
            // both cases a search by date and type can return CardId from the index itself.
            if (IsSqlCe)
            {
                dateOccurredTypeIndex.OnColumn(ColumnCardId).Ascending();
            }
            else
            {
                dateOccurredTypeIndex.Include(ColumnCardId);
            }

            dateOccurredTypeIndex.WithOptions().IfNotExists();

            // Same drop-then-create pattern as the BusinessEvent index, so an EventProperty index
            // under this name is rebuilt with Name, ValueInt and Type as its keys.
            Delete.Index(IndexEventPropertyNameValueIntType)
                .IfExists()
                .OnTable(TableEventProperty);

            var eventPropertyIndex = Create.Index(IndexEventPropertyNameValueIntType)
                .OnTable(TableEventProperty)
                .OnColumn(ColumnName).Ascending()
                .OnColumn(ColumnValueInt).Ascending()
                .OnColumn(ColumnType).Ascending();

            // BusinessEventId is added as a fourth key column on SQL CE and as an included column
            // elsewhere.
            if (IsSqlCe)
            {
                eventPropertyIndex.OnColumn(ColumnBusinessEventId).Ascending();
            }
            else
            {
                eventPropertyIndex.Include(ColumnBusinessEventId);
            }

            eventPropertyIndex.WithOptions().IfNotExists();

            // The index has only key columns, so no platform split is needed here. No delete
            // precedes this create, so IfNotExists keeps any index already under this name
            // unchanged.
            Create.Index(IndexBusinessEventLineTypeParentBusinessEventId)
                .OnTable(TableBusinessEventLine)
                .OnColumn(ColumnType).Ascending()
                .OnColumn(ColumnParentBusinessEventId).Ascending()
                .WithOptions().IfNotExists();

            // Keyed on BusinessEventId then DateOccurred, so it serves lookups by BusinessEventId
            // alone as well as by both columns.
            var journalTransactionBusinessEventIdDateOccurredIndex = Create.Index(IndexJournalTransactionBusinessEventIdDateOccurred)
               .OnTable(TableJournalTransaction)
               .OnColumn(ColumnBusinessEventId).Ascending()
               .OnColumn(ColumnDateOccurred).Ascending();

            // Is13Period is a third key column on SQL CE and an included column elsewhere,
            // matching what 171 does for the DateOccurred index.
            if (IsSqlCe)
            {
                journalTransactionBusinessEventIdDateOccurredIndex.OnColumn(ColumnIs13Period).Ascending();
            }
            else
            {
                journalTransactionBusinessEventIdDateOccurredIndex.Include(ColumnIs13Period);
            }

            journalTransactionBusinessEventIdDateOccurredIndex.WithOptions().IfNotExists();

            // Only SQL CE databases get their foreign keys rebuilt; on other databases this block
            // is skipped and the keys keep their current rules. Each pair deletes before it
            // creates because two keys cannot share one name. The deletes have no IfExists, so
            // each key is expected to be present.
            if (IsSqlCe)
            {
                // Rebuilds the key from InventoryPool.ItemId to Item.RecordId.
                Delete.ForeignKey(ForeignKeyInventoryPoolToItemId)
                    .OnTable(TableInventoryPool);

                // Rule.None sets both the delete and the update rule to no action. Deleting or
                // rekeying an Item row that InventoryPool rows still reference is then rejected
                // rather than cascaded.
                Create.ForeignKey(ForeignKeyInventoryPoolToItemId)
                    .FromTable(TableInventoryPool)
                        .ForeignColumn(ColumnItemId)
                    .ToTable(TableItem)
                        .PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);

                // Rebuilds the key from CardAddress.CardRecordId to Card.RecordId with the same
                // no-action rule.
                Delete.ForeignKey(ForeignKeyCardAddressToCard)
                    .OnTable(TableCardAddress);

                Create.ForeignKey(ForeignKeyCardAddressToCard)
                    .FromTable(TableCardAddress)
                        .ForeignColumn(ColumnCardRecordId)
                    .ToTable(TableCard)
                        .PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);

                // Rebuilds the key from JournalLine.AccountRecordId to Account.RecordId.
                Delete.ForeignKey(ForeignKeyJournalLineToAccount)
                    .OnTable(TableJournalLine);

                Create.ForeignKey(ForeignKeyJournalLineToAccount)
                    .FromTable(TableJournalLine)
                        .ForeignColumn(ColumnAccountRecordId)
                    .ToTable(TableAccount)
                        .PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);

                // Rebuilds the key from JournalTransaction.BusinessEventId to
                // BusinessEvent.RecordId.
                Delete.ForeignKey(ForeignKeyJournalTransactionToBusinessEvent)
                    .OnTable(TableJournalTransaction);

                Create.ForeignKey(ForeignKeyJournalTransactionToBusinessEvent)
                    .FromTable(TableJournalTransaction)
                        .ForeignColumn(ColumnBusinessEventId)
                    .ToTable(TableBusinessEvent)
                        .PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);

                // JournalLine has two of these keys. This second one, to
                // JournalTransaction.RecordId, is deleted and recreated separately from the
                // Account key above.
                Delete.ForeignKey(ForeignKeyJournalLineToJournalTransaction)
                    .OnTable(TableJournalLine);

                Create.ForeignKey(ForeignKeyJournalLineToJournalTransaction)
                    .FromTable(TableJournalLine)
                        .ForeignColumn(ColumnJournalTransactionRecordId)
                    .ToTable(TableJournalTransaction)
                        .PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);
            }
        }

        /// <summary>
        /// Migration 172 alters no data and adds no constraints beyond the SQL CE key rebuild in
        /// AddNewSchema, so this phase and ApplyConstraints are empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
            // Walks the pairs in array order and issues one delete per entry. Adding a pair to
            // UnunsedIndices is all it takes to drop another index in this step.
            foreach (var indexItem in UnunsedIndices)
            {
                // Item2 is the index name and Item1 is its table. For example, the entry ("Role",
                // "IX_Role_ChangeCtr") becomes
                // Delete.Index("IX_Role_ChangeCtr").IfExists().OnTable("Role"). IfExists lets
                // entries whose index is absent pass without error.
                Delete.Index(indexItem.Item2)
                   .IfExists()
                   .OnTable(indexItem.Item1);
            }

            // Dropped only here, after AddNewSchema has created
            // TX_BusinessEventLine_Type_ParentBusinessEventId. That index has the same Type column
            // as its leading key, so Type lookups keep an index.
            Delete.Index(IndexBusinessEventLineType)
                .IfExists()
                .OnTable(TableBusinessEventLine);
        }

        /// <summary>
        /// Pairs of a table name and an index name, with every entry naming an
        /// IX_&lt;table&gt;_ChangeCtr index. As an instance field initializer, the array is built
        /// when the object is constructed, before DropObsoleteSchema reads it.
        /// </summary>
        public Tuple<string, string>[] UnunsedIndices = new Tuple<string, string>[]
        {
            new Tuple<string, string>("AccountBalanceForeign", "IX_AccountBalanceForeign_ChangeCtr"),
            new Tuple<string, string>("AccountBudget", "IX_AccountBudget_ChangeCtr"),
            new Tuple<string, string>("Action", "IX_Action_ChangeCtr"),
            new Tuple<string, string>("ActivitySlip", "IX_ActivitySlip_ChangeCtr"),
            new Tuple<string, string>("Bank", "IX_Bank_ChangeCtr"),
            new Tuple<string, string>("BankFeedAccount", "IX_BankFeedAccount_ChangeCtr"),
            new Tuple<string, string>("BankFeedRuleAllocation", "IX_BankFeedRuleAllocation_ChangeCtr"),
            new Tuple<string, string>("BankFeedTransaction", "IX_BankFeedTransaction_ChangeCtr"),
            new Tuple<string, string>("BusinessEventTemplate", "IX_BusinessEventTemplate_ChangeCtr"),
            new Tuple<string, string>("CardBalanceForeign", "IX_CardBalanceForeign_ChangeCtr"),
            new Tuple<string, string>("CompanyDefaultForm", "IX_CompanyDefaultForm_ChangeCtr"),
            new Tuple<string, string>("CompanyProperty", "IX_CompanyProperty_ChangeCtr"),
            new Tuple<string, string>("ConsolidatedTaxCode", "IX_ConsolidatedTaxCode_ChangeCtr"),
            new Tuple<string, string>("CustomForm", "IX_CustomForm_ChangeCtr"),
            new Tuple<string, string>("CustomReport", "IX_CustomReport_ChangeCtr"),
            new Tuple<string, string>("DataValidation", "IX_DataValidation_ChangeCtr"),
            new Tuple<string, string>("ElectronicReportingSpecification", "IX_ElectronicReportingSpecification_ChangeCtr"),
            new Tuple<string, string>("ElectronicReportingSpecificationDataTemplate", "IX_ElectronicReportingSpecificationDataTemplate_ChangeCtr"),
            new Tuple<string, string>("EmployeePayEvent", "IX_EmployeePayEvent_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentEventFinancialLineJobAllocation", "IX_EmployeePaymentEventFinancialLineJobAllocation_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentEventTimeAllocation", "IX_EmployeePaymentEventTimeAllocation_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentSummary", "IX_EmployeePaymentSummary_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentTemplate", "IX_EmployeePaymentTemplate_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentTemplateAllocation", "IX_EmployeePaymentTemplateAllocation_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentTemplateLine", "IX_EmployeePaymentTemplateLine_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentTemplateLineJobAllocation", "IX_EmployeePaymentTemplateLineJobAllocation_ChangeCtr"),
            new Tuple<string, string>("EmployeePaymentTemplateTimeAllocation", "IX_EmployeePaymentTemplateTimeAllocation_ChangeCtr"),
            new Tuple<string, string>("EmployeePayrollCategoryRegister", "IX_EmployeePayrollCategoryRegister_ChangeCtr"),
            new Tuple<string, string>("EmployeePayrollDetailsEntitlementAccrual", "IX_EmployeePayrollDetailsEntitlementAccrual_ChangeCtr"),
            new Tuple<string, string>("EmployeePayrollHistoryPayrollCategory", "IX_EmployeePayrollHistoryPayrollCategory_ChangeCtr"),
            new Tuple<string, string>("ExemptPayrollCategoryMap", "IX_ExemptPayrollCategoryMap_ChangeCtr"),
            new Tuple<string, string>("GroupPayrollCategoryMap", "IX_GroupPayrollCategoryMap_ChangeCtr"),
            new Tuple<string, string>("IdentifierSequence", "IX_IdentifierSequence_ChangeCtr"),
            new Tuple<string, string>("InventoryTransaction", "IX_InventoryTransaction_ChangeCtr"),
            new Tuple<string, string>("ItemAutoBuildLine", "IX_ItemAutoBuildLine_ChangeCtr"),
            new Tuple<string, string>("ItemCustomFieldValue", "IX_ItemCustomFieldValue_ChangeCtr"),
            new Tuple<string, string>("ItemHistoryLine", "IX_ItemHistoryLine_ChangeCtr"),
            new Tuple<string, string>("ItemImage", "IX_ItemImage_ChangeCtr"),
            new Tuple<string, string>("JobCache", "IX_JobCache_ChangeCtr"),
            new Tuple<string, string>("JobRegister", "IX_JobRegister_ChangeCtr"),
            new Tuple<string, string>("JournalTransaction", "IX_JournalTransaction_ChangeCtr"),
            new Tuple<string, string>("LinkedPayrollCategoryMap", "IX_LinkedPayrollCategoryMap_ChangeCtr"),
            new Tuple<string, string>("LoginSession", "IX_LoginSession_ChangeCtr"),
            new Tuple<string, string>("NonFinancialInventoryEvent", "IX_NonFinancialInventoryEvent_ChangeCtr"),
            new Tuple<string, string>("NonFinancialInventoryEventLine", "IX_NonFinancialInventoryEventLine_ChangeCtr"),
            new Tuple<string, string>("NZGSTReturnOptions", "IX_NZGSTReturnOptions_ChangeCtr"),
            new Tuple<string, string>("OscBankStatement", "IX_OscBankStatement_ChangeCtr"),
            new Tuple<string, string>("OscBankStatementLine", "IX_OscBankStatementLine_ChangeCtr"),
            new Tuple<string, string>("OscMessage", "IX_OscMessage_ChangeCtr"),
            new Tuple<string, string>("PayLiabilityDetails", "IX_PayLiabilityDetails_ChangeCtr"),
            new Tuple<string, string>("PaymentSummarySession", "IX_PaymentSummarySession_ChangeCtr"),
            new Tuple<string, string>("PayrollHistory", "IX_PayrollHistory_ChangeCtr"),
            new Tuple<string, string>("PayRun", "IX_PayRun_ChangeCtr"),
            new Tuple<string, string>("PayRunCustomListValue", "IX_PayRunCustomListValue_ChangeCtr"),
            new Tuple<string, string>("PayRunEmployeeClassification", "IX_PayRunEmployeeClassification_ChangeCtr"),
            new Tuple<string, string>("PayRunTimesheetSelection", "IX_PayRunTimesheetSelection_ChangeCtr"),
            new Tuple<string, string>("PeriodicActivityHistory", "IX_PeriodicActivityHistory_ChangeCtr"),
            new Tuple<string, string>("PurchaseOrder", "IX_PurchaseOrder_ChangeCtr"),
            new Tuple<string, string>("PurchaseOrderLine", "IX_PurchaseOrderLine_ChangeCtr"),
            new Tuple<string, string>("PurchaseOrderLineTemplate", "IX_PurchaseOrderLineTemplate_ChangeCtr"),
            new Tuple<string, string>("PurchaseOrderProperty", "IX_PurchaseOrderProperty_ChangeCtr"),
            new Tuple<string, string>("PurchaseOrderTemplate", "IX_PurchaseOrderTemplate_ChangeCtr"),
            new Tuple<string, string>("PurchaseQuote", "IX_PurchaseQuote_ChangeCtr"),
            new Tuple<string, string>("PurchaseQuoteLine", "IX_PurchaseQuoteLine_ChangeCtr"),
            new Tuple<string, string>("PurchaseQuoteLineTemplate", "IX_PurchaseQuoteLineTemplate_ChangeCtr"),
            new Tuple<string, string>("PurchaseQuoteProperty", "IX_PurchaseQuoteProperty_ChangeCtr"),
            new Tuple<string, string>("PurchaseQuoteTemplate", "IX_PurchaseQuoteTemplate_ChangeCtr"),
            new Tuple<string, string>("ReportableEmployeePaymentSummaryField", "IX_ReportableEmployeePaymentSummaryField_ChangeCtr"),
            new Tuple<string, string>("ReportablePaymentSummaryField", "IX_ReportablePaymentSummaryField_ChangeCtr"),
            new Tuple<string, string>("ReportablePaymentSummaryFieldPayrollCategoryMap", "IX_ReportablePaymentSummaryFieldPayrollCategoryMap_ChangeCtr"),
            new Tuple<string, string>("Role", "IX_Role_ChangeCtr"),
            new Tuple<string, string>("RoleEntitlement", "IX_RoleEntitlement_ChangeCtr"),
            new Tuple<string, string>("SaleOrderLine", "IX_SaleOrderLine_ChangeCtr"),
            new Tuple<string, string>("SaleOrderProperty", "IX_SaleOrderProperty_ChangeCtr"),
            new Tuple<string, string>("SaleOrderTemplate", "IX_SaleOrderTemplate_ChangeCtr"),
            new Tuple<string, string>("SaleQuote", "IX_SaleQuote_ChangeCtr"),
            new Tuple<string, string>("SaleQuoteLine", "IX_SaleQuoteLine_ChangeCtr"),
            new Tuple<string, string>("SaleQuoteLineTemplate", "IX_SaleQuoteLineTemplate_ChangeCtr"),
            new Tuple<string, string>("SaleQuoteTemplate", "IX_SaleQuoteTemplate_ChangeCtr"),
            new Tuple<string, string>("ScheduleAction", "IX_ScheduleAction_ChangeCtr"),
            new Tuple<string, string>("StatePayrollTaxPayrollCategory", "IX_StatePayrollTaxPayrollCategory_ChangeCtr"),
            new Tuple<string, string>("SuperannuationFund", "IX_SuperannuationFund_ChangeCtr"),
            new Tuple<string, string>("TaxCodeCollectedAccount", "IX_TaxCodeCollectedAccount_ChangeCtr"),
            new Tuple<string, string>("TaxCodePaidAccount", "IX_TaxCodePaidAccount_ChangeCtr"),
            new Tuple<string, string>("TaxTable", "IX_TaxTable_ChangeCtr"),
            new Tuple<string, string>("TimeBillingTaskRegister", "IX_TimeBillingTaskRegister_ChangeCtr"),
            new Tuple<string, string>("TimeBillingTaskRegisters", "IX_TimeBillingTaskRegisters_ChangeCtr"),
            new Tuple<string, string>("Timesheet", "IX_Timesheet_ChangeCtr"),
            new Tuple<string, string>("TimesheetEntry", "IX_TimesheetEntry_ChangeCtr"),
            new Tuple<string, string>("TimeSheetEntryTransactionLine", "IX_TimeSheetEntryTransactionLine_ChangeCtr"),
            new Tuple<string, string>("UserData", "IX_UserData_ChangeCtr"),
            new Tuple<string, string>("UserPreferences", "IX_UserPreferences_ChangeCtr"),
            new Tuple<string, string>("UserProperty", "IX_UserProperty_ChangeCtr"),
            new Tuple<string, string>("UserRole", "IX_UserRole_ChangeCtr"),
        };
    }
}
