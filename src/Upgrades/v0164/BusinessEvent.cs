/*
 * Row shape for the BusinessEvent query in upgrade 164, holding the account, card, currency, type
 * and amounts used to rebuild card balances.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0164
{
    internal class BusinessEvent
    {
        public int AccountId { get; set; }

        public int CardId { get; set; }

        public int ForeignCurrencyId { get; set; }

        public int Type { get; set; }

        public decimal AppliedAmount { get; set; }

        public decimal AppliedAmountForeign { get; set; }

        public decimal CachedAmount { get; set; }

        public decimal CachedAmountForeign { get; set; }
    }
}
