/*
 * Upgrade 164 adds a CurrentBalanceLocal column, defaulting to 0, to AccountBalanceForeign and
 * CardBalanceForeign, and then fills it from existing data. The data step looks up two default
 * accounts by index and loads the foreign-currency business events, both balance tables and the
 * journal lines posted to those two accounts. It then rewrites each card balance row from its
 * business events and each account balance row from its journal lines. If either default account
 * is not found exactly once, nothing is updated.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0164
{
    using FluentMigrator;
    using FluentMigrator.Builders.Alter.Table;
    using FluentMigrator.Builders.Create.ForeignKey;
    using FluentMigrator.Builders.Create.Index;
    using FluentMigrator.Expressions;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    [Migration(164)]
    public class V164Upgrade : VersionUpgrade
    {
        public const string AccountBalanceForeignTable = "AccountBalanceForeign";
        public const string CardBalanceForeignTable = "CardBalanceForeign";

        public const string CurrentBalanceLocalColumn = "CurrentBalanceLocal";
        public const string CurrentBalanceForeignColumn = "CurrentBalanceForeign";

        /// <summary>
        /// These are AccountIndex values in CompanyDefaultAccount; the account ids they resolve to
        /// choose which journal lines are read and how each line is signed.
        /// </summary>
        private const int tradeDebitorsAccountIndexId = 7;
        private const int tradeCreditorsAccountIndexId = 13;
        private const string recordIdColumn = "RecordId";

        protected override void AddNewSchema()
        {
            Alter.Table(AccountBalanceForeignTable)
                .AddColumn(CurrentBalanceLocalColumn).AsDecimal(19, 3).NotNullable().WithDefaultValue(0.0m);

            Alter.Table(CardBalanceForeignTable)
                .AddColumn(CurrentBalanceLocalColumn).AsDecimal(19, 3).NotNullable().WithDefaultValue(0.0m);
        }

        protected override void AlterData()
        {
            Task.Add(UpdateLocalBalances);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private void UpdateLocalBalances(IMigrationProcessor processor)
        {
            // Both lookups must succeed before any query or update runs; a missing or duplicated
            // default account leaves both balance tables as they are.
            int? tradeDebitorsAccountRecordId = GetAccountIdFromAccountIndexId(processor, tradeDebitorsAccountIndexId);
            if (tradeDebitorsAccountRecordId == null)
            {
                return;
            }

            int? tradeCreditorsAccountRecordId = GetAccountIdFromAccountIndexId(processor, tradeCreditorsAccountIndexId);
            if (tradeCreditorsAccountRecordId == null)
            {
                return;
            }

            const string businessEventQuery = "SELECT AccountId, CardId, ForeignCurrencyId, AppliedAmount, AppliedAmountForeign, CachedAmount, CachedAmountForeign, Type FROM BusinessEvent WHERE ForeignCurrencyId IS NOT NULL";
            const string cardBalanceForeignQuery = "SELECT RecordId, CardId, ForeignCurrencyId, CurrentBalanceLocal, CurrentBalanceForeign FROM CardBalanceForeign";
            const string accountBalanceForeignQuery = "SELECT RecordId, AccountId, ForeignCurrencyId, CurrentBalanceLocal, CurrentBalanceForeign FROM AccountBalanceForeign";
            // The two account ids are joined into the IN list, so only journal lines on those two
            // accounts are read.
            string journalItemsQuery = "SELECT JT.BusinessEventId, JT.ForeignCurrencyId, JL.AccountRecordId, JL.Amount, JL.AmountForeign, JL.IsCredit FROM JournalTransaction as JT join JournalLine as JL on JT.RecordId = JL.JournalTransactionRecordId WHERE JT.ForeignCurrencyId IS NOT NULL AND JL.AccountRecordId IN (" + tradeDebitorsAccountRecordId + "," + tradeCreditorsAccountRecordId + ")";

            // The business events are read once into an array and then filtered in memory for each
            // card balance row.
            var allBusinessEvents = processor.ExecuteQuery<BusinessEvent>(businessEventQuery).ToArray();
            var cardBalanceForeigns = processor.ExecuteQuery<CardBalanceForeign>(cardBalanceForeignQuery);
            var accountBalanceForeigns = processor.ExecuteQuery<AccountBalanceForeign>(accountBalanceForeignQuery);
            var allJournalLines = processor.ExecuteQuery<JournalLine>(journalItemsQuery);

            foreach (var listItem in cardBalanceForeigns)
            {
                var cardId = listItem.CardId;
                var foreignCurrencyId = listItem.ForeignCurrencyId;

                // The foreign balance is reset here, but CurrentBalanceLocal is not reset and
                // builds on the value read from the table.
                listItem.CurrentBalanceForeign = 0.00m;
                // Events are matched on both card and currency, so each row sums only the events
                // in its own currency.
                var businessEvents = allBusinessEvents.Where(a => a.CardId == cardId && a.ForeignCurrencyId == foreignCurrencyId);

                foreach (var businessEvent in businessEvents)
                {
                    switch (businessEvent.Type)
                    {
                        // Only event types 6 and 7 change a card balance; other types are skipped.
                        case 6:
                        case 7:
                            // Each event adds its unapplied remainder; a cached amount of 500 with
                            // 200 applied adds 300.
                            listItem.CurrentBalanceLocal += businessEvent.CachedAmount - businessEvent.AppliedAmount;
                            listItem.CurrentBalanceForeign += businessEvent.CachedAmountForeign - businessEvent.AppliedAmountForeign;
                            break;
                    }
                }

                processor.Process(new UpdateDataExpression
                {
                    TableName = CardBalanceForeignTable,
                    Set = new List<KeyValuePair<string, object>>()
                    {
                        new KeyValuePair<string, object>(CurrentBalanceLocalColumn, listItem.CurrentBalanceLocal),
                        new KeyValuePair<string, object>(CurrentBalanceForeignColumn, listItem.CurrentBalanceForeign)
                    },
                    Where = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(recordIdColumn, listItem.RecordId) }
                });
            }

            // Rows for accounts other than the two default ones find no journal lines, so they are
            // written back with CurrentBalanceLocal as it was read.
            foreach (var accountBalanceForeign in accountBalanceForeigns)
            {
                int accountId = accountBalanceForeign.AccountId;
                int foreignCurrencyId = accountBalanceForeign.ForeignCurrencyId;

                var journalLines = allJournalLines.Where(j => j.AccountRecordId == accountId && j.ForeignCurrencyId == foreignCurrencyId);
                foreach (var journalLine in journalLines)
                {
                    // On the creditors account a credit of 100 adds 100 and a debit of 100
                    // subtracts it. On the debitors account the amount is negated first, so a
                    // debit of 100 adds 100.
                    decimal amount = journalLine.AccountRecordId == tradeCreditorsAccountRecordId ? journalLine.Amount : -journalLine.Amount;
                    accountBalanceForeign.CurrentBalanceLocal += journalLine.IsCredit ? amount : -amount;
                }

                processor.Process(new UpdateDataExpression
                {
                    TableName = AccountBalanceForeignTable,
                    Set = new List<KeyValuePair<string, object>>()
                    {
                        new KeyValuePair<string, object>(CurrentBalanceLocalColumn, accountBalanceForeign.CurrentBalanceLocal)
                    },
                    Where = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(recordIdColumn, accountBalanceForeign.RecordId) }
                });
            }
        }

        /// <summary>
        /// Returns the AccountRecordId for one AccountIndex, or null when there are no rows, when
        /// there is more than one row, or when the single row's value is null.
        /// </summary>
        private int? GetAccountIdFromAccountIndexId(IMigrationProcessor processor, int accountIndex)
        {
            string getTradeDebitorsAccountIdQuery = "SELECT AccountRecordId FROM CompanyDefaultAccount WHERE AccountIndex = " + accountIndex;
            int?[] tradeDebitors = processor.ExecuteQuery<int?>(getTradeDebitorsAccountIdQuery).ToArray();
            if (tradeDebitors.Length == 1)
            {
                return tradeDebitors.First();
            }

            return null;
        }
    }
}
