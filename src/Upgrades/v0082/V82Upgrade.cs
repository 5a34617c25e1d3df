/*
 * Migration 82 retypes and adds bank feed and business event columns, all in the add-schema step,
 * and its other three steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0082
{
    [Migration(82)]
    public class V82Upgrade : VersionUpgrade
    {
		private const string BankFeedEventTableName = "BankFeedEvent";
		private const string BankFeedRuleAllocationTableName = "BankFeedRuleAllocation";
		private const string BankFeedTransactionTableName = "BankFeedTransaction";
		private const string BusinessEventTableName = "BusinessEvent";

		protected override void AddNewSchema()
        {
			// Existing amounts are retyped to decimal(19,2), so they keep two decimal places and
			// at most 17 digits before the point.
			Alter.Table(BankFeedEventTableName).AlterColumn("BalanceAmount").AsDecimal(19, 2).Nullable();
			Alter.Table(BankFeedEventTableName).AlterColumn("AccruedCreditInterest").AsDecimal(19, 2).Nullable();
			Alter.Table(BankFeedEventTableName).AlterColumn("AccruedDebitInterest").AsDecimal(19, 2).Nullable();
			Alter.Table(BankFeedEventTableName).AddColumn("ClosingBalanceAmount").AsDecimal(19, 2).Nullable();
			// The column is not nullable and defaults to true, so rows already in the table get
			// true when the column is added.
			Alter.Table(BankFeedRuleAllocationTableName).AddColumn("UseDefaultTaxCode").AsBoolean().NotNullable().WithDefaultValue(true);
			Alter.Table(BankFeedTransactionTableName).AddColumn("TextField").AsString(Default_String_Size).Nullable();
			Alter.Table(BusinessEventTableName).AddColumn("BFCreationRuleId").AsInt32().Nullable();
		}

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
