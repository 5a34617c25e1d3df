/*
 * Upgrade 169 adds two boolean columns to CompanyPreferences, both defaulting to false, and
 * recomputes the tax-inclusive unit price of selected sale order lines and business event lines.
 * AlterData registers two data steps that share one routine. That routine reads the candidate
 * lines, loads each line's tax components, derives the inclusive unit amount and writes it back by
 * RecordId, one row at a time.
 */
using FluentMigrator;
using FluentMigrator.Expressions;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0169
{
    [Migration(169)]
    public class V169Upgrade : VersionUpgrade
    {
        public const string TableCompanyPreferences = "CompanyPreferences";
        public const string UseLiveCurrencyRates = "UseLiveCurrencyRates";
        public const string UseAlphaAccountIdentifier = "UseAlphaAccountIdentifier";

        public const string SaleOrderLineTable = "SaleOrderLine";
        public const string BusinessEventLineTable = "BusinessEventLine";
        public const string UnitAmountInclusiveColumn = "UnitAmountInclusive";
        public const string RecordIdColumn = "RecordId";

        /// <summary>
        /// The columns are non-nullable with a default of false, so rows that already exist get a
        /// value when the columns are added.
        /// </summary>
        protected override void AddNewSchema()
        {
            Alter.Table(TableCompanyPreferences)
                .AddColumn(UseLiveCurrencyRates).AsBoolean().NotNullable().WithDefaultValue(false);
            Alter.Table(TableCompanyPreferences)
                .AddColumn(UseAlphaAccountIdentifier).AsBoolean().NotNullable().WithDefaultValue(false);
        }

        protected override void AlterData()
        {
            Task.Add(RecalculateSaleOrderLineUnitAmountInclusive);
            Task.Add(RecalculateBusinessEventLineUnitAmountInclusive);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private void RecalculateSaleOrderLineUnitAmountInclusive(IMigrationProcessor processor)
        {
            // Only lines of type 8 that have a tax transaction are recomputed, and only on
            // local-currency orders with a positive cached tax that were modified after the fixed
            // cutoff.
            const string query =
                @"SELECT SOL.RecordId, SOL.Amount, SOL.UnitAmount, SOL.UnitAmountInclusive, SOL.UnitCount, SOL.TaxTransactionId, SOL.PercentDiscount
                          FROM SaleOrderLine AS SOL JOIN SaleOrder AS SO ON SO.RecordId = SOL.ParentSaleOrderId
                          WHERE SOL.Type = 8 AND SOL.TaxTransactionId IS NOT NULL AND SO.ForeignCurrencyId IS NULL 
                            AND LastModified > '2019-01-01' AND SO.CachedTaxAmount > 0;";

            RecalculateLineUnitAmountInclusive(processor, query, SaleOrderLineTable);
        }

        private void RecalculateBusinessEventLineUnitAmountInclusive(IMigrationProcessor processor)
        {
            // Same filter for business event lines of type 19, further limited to events that have
            // a source sale order.
            const string query =
                @"SELECT BEL.RecordId, BEL.Amount, BEL.UnitAmount, BEL.UnitAmountInclusive, BEL.UnitCount, BEL.TaxTransactionId, BEL.PercentDiscount
                          FROM BusinessEventLine AS BEL JOIN BusinessEvent AS BE ON BE.RecordId = BEL.ParentBusinessEventId
                          WHERE BEL.Type = 19 AND BEL.TaxTransactionId IS NOT NULL AND BE.ForeignCurrencyId IS NULL 
                            AND LastModified > '2019-01-01' AND BE.CachedTaxAmount > 0 AND BE.SourceSaleOrderId IS NOT NULL;";

            RecalculateLineUnitAmountInclusive(processor, query, BusinessEventLineTable);
        }

        private void RecalculateLineUnitAmountInclusive(IMigrationProcessor processor, string query, string tableName)
        {
            // ToArray reads every candidate line before the first update is sent.
            var itemLines = processor.ExecuteQuery<ItemLine>(query).ToArray();

            foreach (var item in itemLines)
            {
                // Zero units or a 100% discount would make the divisor below zero, so those lines
                // fall back to the exclusive unit amount.
                if (item.UnitCount != 0 && item.PercentDiscount != 100)
                {
                    // Runs one component query per line.
                    item.TaxTransactionComponents = GetTaxTransactionComponents(processor, item.TaxTransactionId).ToList();

                    var taxedLineAmountBeforeDiscount = item.Amount + item.GetEffectiveTaxAmount();
                    // For example, an amount of 90 plus tax of 9 over 2 units is 49.5, and
                    // dividing by 0.9 for a 10% discount gives 55.
                    item.UnitAmountInclusive = taxedLineAmountBeforeDiscount / item.UnitCount / (1 - item.PercentDiscount / 100);
                }
                else
                {
                    item.UnitAmountInclusive = item.UnitAmount;
                }

                // Each line gets its own update keyed by RecordId, sent through the processor
                // inside the loop.
                processor.Process(new UpdateDataExpression
                {
                    TableName = tableName,
                    Set = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>(UnitAmountInclusiveColumn, item.UnitAmountInclusive) },
                    Where = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>(RecordIdColumn, item.RecordId) }
                });
            }
        }

        /// <summary>
        /// Returns every component row of one tax transaction; string.Format puts the integer id in
        /// place of {0}.
        /// </summary>
        private IEnumerable<TaxTransactionComponent> GetTaxTransactionComponents(IMigrationProcessor processor, int taxTransactionId)
        {
            const string query =
                @"SELECT Amount, CalculatedTaxAmount, Type
                                                 FROM TaxTransactionComponent
                                                 WHERE TaxTransactionId = {0}";

            var taxTransactionComponents = string.Format(query, taxTransactionId);
            return processor.ExecuteQuery<TaxTransactionComponent>(taxTransactionComponents);
        }
    }
}
