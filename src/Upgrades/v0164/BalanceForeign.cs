/*
 * Plain data holders: BalanceForeign pairs a record and currency id with local and foreign
 * balances, and subclasses add a card or account id.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0164
{
    internal class CardBalanceForeign : BalanceForeign
    {
        public int CardId { get; set; }
    }

    internal class AccountBalanceForeign : BalanceForeign
    {
        public int AccountId { get; set; }
    }

    internal class BalanceForeign
    {
        public int RecordId { get; set; }

        public int ForeignCurrencyId { get; set; }

        public decimal CurrentBalanceLocal { get; set; }

        public decimal CurrentBalanceForeign { get; set; }
    }
}
