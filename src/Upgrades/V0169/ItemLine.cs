/*
 * Row shapes that ExecuteQuery fills in upgrade 169: an item line and the components of its tax
 * transaction. The upgrade loads the components into a line and then asks the line for the tax to
 * add to its amount.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0169
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ItemLine
    {
        public int RecordId { get; set; }

        public int TaxTransactionId { get; set; }

        public decimal Amount { get; set; }

        public decimal UnitAmount { get; set; }

        public decimal UnitAmountInclusive { get; set; }

        public decimal UnitCount { get; set; }

        public decimal PercentDiscount { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public List<TaxTransactionComponent> TaxTransactionComponents { get; set; }

        /// <summary>
        /// Adds up the component amounts, subtracting withheld components and skipping post-event
        /// ones. The list must be set first, and an empty list gives 0. For example, a component of
        /// 15 and a withheld one of 2 give 13.
        /// </summary>
        public decimal GetEffectiveTaxAmount()
        {
            var taxAmount = default(decimal);

            foreach (var taxComponent in TaxTransactionComponents)
            {
                if (taxComponent.TaxTransactionComponentType == TaxTransactionComponentTypes.WithheldComponent)
                {
                    taxAmount -= taxComponent.Amount;
                }
                else if (taxComponent.TaxTransactionComponentType != TaxTransactionComponentTypes.PostEventComponent)
                {
                    taxAmount += taxComponent.Amount;
                }
            }

            return taxAmount;
        }
    }

    internal class TaxTransactionComponent
    {
        public decimal Amount { get; set; }

        public decimal CalculatedTaxAmount { get; set; }

        public int Type { get; set; }

        /// <summary>
        /// Casts the stored integer without checking that it names a defined member.
        /// </summary>
        public TaxTransactionComponentTypes TaxTransactionComponentType => (TaxTransactionComponentTypes)Type;
    }
}
