/*
 * Adds a nullable boolean TaxablePaymentsReporting column to BankFeedRule, then fills it from
 * supplier buying details. AddNewSchema declares the column. AlterData queues
 * UpdateTaxablePaymentReporting, which reads each rule with RuleType 0 whose CardId matches a
 * SupplierBuyingDetails.SupplierId. It then writes that supplier's flag onto the rule with one
 * UPDATE per row, keyed on RecordId. The task writes to the new column, so it relies on the schema
 * step having run first, and rules with no matching supplier keep null.
 */
using System.Collections.Generic;
using FluentMigrator;
using FluentMigrator.Expressions;
using System;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0174
{
    /// <summary>
    /// Add new column `BankFeedRule.TaxablePaymentsReporting` to store tax reporting. Copy data from `SupplierBuyingDetails`.
    /// </summary>
    [Migration(174)]
    public class V174Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Also used as the alias in the query below, so reading a row by this name finds the
        /// selected supplier value.
        /// </summary>
        public const string TaxablePaymentsReportingColumn = "TaxablePaymentsReporting";
        public const string BankFeedRuleTable = "BankFeedRule";
        public const string RecordIdColumn = "RecordId";
        public const string RuleTypeColumn = "RuleType";

        /// <summary>
        /// The WHERE acts as an inner join: a rule with a null CardId or no supplier row is left
        /// out, and a supplier appearing in several rows returns the rule once per row, so it is
        /// updated once per row.
        /// </summary>
        private const string SpendMoneyRuleWithSupplierQuery = @"SELECT Q2.TaxablePaymentsReporting as TaxablePaymentsReporting,
                                                                Q1.RecordId as RecordId
                                                                FROM BankFeedRule Q1,
                                                                (SELECT SupplierId, TaxablePaymentsReporting FROM SupplierBuyingDetails) Q2
                                                                WHERE Q1.RuleType=0
                                                                AND Q1.CardId IS NOT NULL
                                                                AND Q2.SupplierId = Q1.CardId";

        /// <summary>
        /// Add column 'BankFeedRule.<see cref="TaxablePaymentsReportingColumn"/>'.
        /// </summary>
        protected override void AddNewSchema()
        {
            this.Alter
                .Table(BankFeedRuleTable)
                .AddColumn(TaxablePaymentsReportingColumn)
                .AsBoolean()
                .Nullable();
        }

        /// <summary>
        /// Transform the existing imported data
        /// </summary>
        protected override void AlterData()
        {
            // Runs as a processor task because it must read existing rows before it can build the
            // updates.
            this.Task.Add(UpdateTaxablePaymentReporting);
        }

        /// <summary>
        /// Nothing to transform.
        /// </summary>
        protected override void ApplyConstraints()
        {
            // No constraints to transform.
        }

        /// <summary>
        /// Nothing to transform existing.
        /// </summary>
        protected override void DropObsoleteSchema()
        {
            // No drops.
        }

        private static void UpdateTaxablePaymentReporting(IMigrationProcessor processor)
        {
            // Loads the whole result set in memory; Tables[0] holds the single SELECT's rows.
            foreach (System.Data.DataRow data in processor.Read(SpendMoneyRuleWithSupplierQuery).Tables[0].Rows)
            {
                // A DBNull from the reader is turned into a plain null before it is handed to the
                // update expression.
                List<KeyValuePair<string, object>> update = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>(TaxablePaymentsReportingColumn,
                                                 DBNull.Value.Equals(data[TaxablePaymentsReportingColumn])
                                                     ? null
                                                     : data[TaxablePaymentsReportingColumn])
                };
                // Matching on RecordId limits each update to the one rule that produced this row.
                List<KeyValuePair<string, object>> whereClause = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>(RecordIdColumn, data[RecordIdColumn])
                };
                UpdateDataExpression updateSql = new UpdateDataExpression
                {
                    TableName = BankFeedRuleTable,
                    Set = update,
                    Where = whereClause
                };
                // Runs at once, one statement per row; for example, three matching rules issue
                // three separate updates.
                processor.Process(updateSql);
            }
        }
    }
}
