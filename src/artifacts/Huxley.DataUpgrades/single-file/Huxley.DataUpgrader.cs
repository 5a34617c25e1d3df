using FluentMigrator; using FluentMigrator.Builders.Alter.Table; using FluentMigrator.Builders.Create.Index; using FluentMigrator.Builders.Create.ForeignKey; using FluentMigrator.Builders; using FluentMigrator.Expressions; using System; using System.Collections.Generic; using System.Data; using System.Linq;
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
            const string query =
                @"SELECT SOL.RecordId, SOL.Amount, SOL.UnitAmount, SOL.UnitAmountInclusive, SOL.UnitCount, SOL.TaxTransactionId, SOL.PercentDiscount
                          FROM SaleOrderLine AS SOL JOIN SaleOrder AS SO ON SO.RecordId = SOL.ParentSaleOrderId
                          WHERE SOL.Type = 8 AND SOL.TaxTransactionId IS NOT NULL AND SO.ForeignCurrencyId IS NULL 
                            AND LastModified > '2019-01-01' AND SO.CachedTaxAmount > 0;";

            RecalculateLineUnitAmountInclusive(processor, query, SaleOrderLineTable);
        }

        private void RecalculateBusinessEventLineUnitAmountInclusive(IMigrationProcessor processor)
        {
            const string query =
                @"SELECT BEL.RecordId, BEL.Amount, BEL.UnitAmount, BEL.UnitAmountInclusive, BEL.UnitCount, BEL.TaxTransactionId, BEL.PercentDiscount
                          FROM BusinessEventLine AS BEL JOIN BusinessEvent AS BE ON BE.RecordId = BEL.ParentBusinessEventId
                          WHERE BEL.Type = 19 AND BEL.TaxTransactionId IS NOT NULL AND BE.ForeignCurrencyId IS NULL 
                            AND LastModified > '2019-01-01' AND BE.CachedTaxAmount > 0 AND BE.SourceSaleOrderId IS NOT NULL;";

            RecalculateLineUnitAmountInclusive(processor, query, BusinessEventLineTable);
        }

        private void RecalculateLineUnitAmountInclusive(IMigrationProcessor processor, string query, string tableName)
        {
            var itemLines = processor.ExecuteQuery<ItemLine>(query).ToArray();

            foreach (var item in itemLines)
            {
                if (item.UnitCount != 0 && item.PercentDiscount != 100)
                {
                    item.TaxTransactionComponents = GetTaxTransactionComponents(processor, item.TaxTransactionId).ToList();

                    var taxedLineAmountBeforeDiscount = item.Amount + item.GetEffectiveTaxAmount();
                    item.UnitAmountInclusive = taxedLineAmountBeforeDiscount / item.UnitCount / (1 - item.PercentDiscount / 100);
                }
                else
                {
                    item.UnitAmountInclusive = item.UnitAmount;
                }

                processor.Process(new UpdateDataExpression
                {
                    TableName = tableName,
                    Set = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>(UnitAmountInclusiveColumn, item.UnitAmountInclusive) },
                    Where = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>(RecordIdColumn, item.RecordId) }
                });
            }
        }

        private IEnumerable<TaxTransactionComponent> GetTaxTransactionComponents(IMigrationProcessor processor, int taxTransactionId)
        {
            const string query =
                @"SELECT Amount, CalculatedTaxAmount, Type
                                                 FROM TaxTransactionComponent
                                                 WHERE TaxTransactionId = {0}";

            var taxTransactionComponents = string.Format(query, taxTransactionId);
            var results = processor.ExecuteQuery<TaxTransactionComponent>(taxTransactionComponents);
            return results;
        }
    }
}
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

        public TaxTransactionComponentTypes TaxTransactionComponentType => (TaxTransactionComponentTypes)Type;
    }
}
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0168
{
    using FluentMigrator;
    using System.Data;

    [Migration(168)]
    public class V168Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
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
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0166
{
    using FluentMigrator;
    using System.Data;

    [Migration(166)]
    public class V166Upgrade : VersionUpgrade
    {
        public const string TableBusinessEvent = "BusinessEvent";
        public const string TableBusinessEventLine = "BusinessEventLine";
        public const string TableJournalLine = "JournalLine";
        public const string TableAccount = "Account";

        public const string ColumnParentBusinessEventId = "ParentBusinessEventId";
        public const string ColumnAccountRecordId = "AccountRecordId";
        public const string ColumnRecordId = "RecordId";
        public const string ColumnAllocatedAmountForeign = "AllocatedAmountForeign";
        public const string ColumnAppliedAmountForeign = "AppliedAmountForeign";
        public const string ColumnType = "Type";

        public const string ForeignKeyBusinessEventLineToBusinessEvent = "FK_BusinessEventLine_BusinessEvent";
        public const string ForeignKeyJournalLineToAccount = "FK_JournalLine_Account";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            const string sqlCommand = @"UPDATE [BusinessEvent] SET 
                  [AllocatedAmountForeign] = CASE WHEN [AllocatedAmountForeign] IS NULL THEN 0 ELSE [AllocatedAmountForeign] END, 
                  [AppliedAmountForeign] = CASE WHEN [AppliedAmountForeign] IS NULL THEN 0 ELSE [AppliedAmountForeign] END 
                  WHERE ([AllocatedAmountForeign] is NULL OR [AppliedAmountForeign] is NULL) AND [Type] in (6,7)";

            Execute.Sql(sqlCommand);
        }

        protected override void ApplyConstraints()
        {
            if (this.IsSqlCe)
            {
                Delete.ForeignKey(ForeignKeyBusinessEventLineToBusinessEvent).OnTable(TableBusinessEventLine);
                Create
                    .ForeignKey(ForeignKeyBusinessEventLineToBusinessEvent)
                    .FromTable(TableBusinessEventLine).ForeignColumn(ColumnParentBusinessEventId)
                    .ToTable(TableBusinessEvent).PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);

                Delete.ForeignKey(ForeignKeyJournalLineToAccount).OnTable(TableJournalLine);
                Create
                    .ForeignKey(ForeignKeyJournalLineToAccount)
                    .FromTable(TableJournalLine).ForeignColumn(ColumnAccountRecordId)
                    .ToTable(TableAccount).PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);
            }
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0167
{
    using FluentMigrator;
    using System.Data;

    [Migration(167)]
    public class V167Upgrade : VersionUpgrade
    {
        public const string TableInventoryPool = "InventoryPool";
        public const string TableItem = "Item";
        public const string ColumnItemId = "ItemId";
        public const string ColumnQuantity = "Quantity";
        public const string ColumnChangeCtr = "ChangeCtr";
        public const string ColumnRecordId = "RecordId";

        public const string ForeignKeyInventoryPoolToItem = "FK_InventoryPool_Item";
        public const string IndexInventoryPoolItem = "IX_InventoryPool_ItemId";

        protected override void AddNewSchema()
        {
            if (this.IsSqlCe)
            {
                Delete.ForeignKey(ForeignKeyInventoryPoolToItem).OnTable(TableInventoryPool);
            }

            Delete.Index(IndexInventoryPoolItem).IfExists().OnTable(TableInventoryPool);

            var createIndexSyntax = Create.Index(IndexInventoryPoolItem).OnTable(TableInventoryPool)
                .OnColumn(ColumnItemId).Ascending();

            if (this.IsSqlCe)
            {
                // Cannot include in Sqlce
                createIndexSyntax.OnColumn(ColumnQuantity).Ascending().OnColumn(ColumnChangeCtr).Ascending();
            }
            else
            {
                createIndexSyntax.Include(ColumnQuantity).Include(ColumnChangeCtr);
            }
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            if (this.IsSqlCe)
            {
                Create
                    .ForeignKey(ForeignKeyInventoryPoolToItem)
                    .FromTable(TableInventoryPool).ForeignColumn(ColumnItemId)
                    .ToTable(TableItem).PrimaryColumn(ColumnRecordId)
                    .OnDeleteOrUpdate(Rule.None);
            }
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0165
{
    using FluentMigrator;
    using System.Data;

    [Migration(165)]
    public class V165Upgrade : VersionUpgrade
    {
        public const string TableAccount = "Account";
        public const string TableJournalLine = "JournalLine";
        public const string TableBusinessEvent = "BusinessEvent";
        public const string TableBusinessEventLine = "BusinessEventLine";
        public const string ColumnIdentifier = "Identifier";
        public const string ColumnDateOccurred = "DateOccurred";
        public const string ColumnType = "Type";
        public const string ColumnAccountRecordId = "AccountRecordId";
        public const string ColumnJournalTransactionRecordId = "JournalTransactionRecordId";
        public const string ColumnParentBusinessEventId = "ParentBusinessEventId";
        public const string ColumnAccountId = "AccountId";
        public const string ColumnCredit = "IsCredit";
        public const string ColumnAmount = "Amount";

        public const string IndexBusinessEventDateOccurredAndType = "IX_BusinessEvent_DateOccurred_Type";
        public const string IndexJournalLineAccountRecordAndJournalTransaction = "IX_JournalLine_AccountRecordId_JournalTransactionRecordId";
        public const string IndexBusinessEventLineParentBusinessEventIdAndAccountId = "IX_BusinessEventLine_ParentBusinessEventId_AccountId";

        protected override void AddNewSchema()
        {
            FluentMigrator.Builders.IColumnOptionSyntax<IAlterTableColumnOptionOrAddColumnOrAlterColumnSyntax, IAlterTableColumnOptionOrAddColumnOrAlterColumnOrForeignKeyCascadeSyntax> columnSyntax = Alter.Table(TableAccount).AddColumn(ColumnIdentifier).AsString(255).NotNullable();
            columnSyntax.WithDefaultValue("");

            // Add new indices
            Create.Index(IndexBusinessEventDateOccurredAndType)
                    .OnTable(TableBusinessEvent)
                        .OnColumn(ColumnDateOccurred).Ascending()
                        .OnColumn(ColumnType).Ascending()
                        .WithOptions().IfNotExists();

            var indexSyntax = Create.Index(IndexJournalLineAccountRecordAndJournalTransaction)
                                .OnTable(TableJournalLine)
                                    .OnColumn(ColumnAccountRecordId).Ascending()
                                    .OnColumn(ColumnJournalTransactionRecordId).Ascending();

            if (this.IsSqlCe)
            {
                // Cannot include in Sqlce
                indexSyntax.OnColumn(ColumnAmount).Ascending()
                           .OnColumn(ColumnCredit).Ascending();
            }
            else
            {
                indexSyntax.Include(ColumnAmount).Include(ColumnCredit);
            }

            indexSyntax.WithOptions().IfNotExists();

            Create.Index(IndexBusinessEventLineParentBusinessEventIdAndAccountId)
                  .OnTable(TableBusinessEventLine)
                    .OnColumn(ColumnParentBusinessEventId).Ascending()
                    .OnColumn(ColumnAccountId).Ascending()
                    .WithOptions().IfNotExists();
        }

        protected override void AlterData()
        {
            // We need to populate Identifier column with AcctType-AccountNumber4digit format, for example: "EX-0200".
            const string sqlCommand = @"UPDATE [Account] SET [Identifier] = CAST(AcctType AS NVARCHAR(2)) + '-' + SUBSTRING('0000', 1, 4 - (LEN(CAST(AccountNumber AS NVARCHAR(4))))) + CAST(AccountNumber AS NVARCHAR(4));";
            Execute.Sql(sqlCommand);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
            Delete.Index("TX_BusinessEvent_Type").IfExists().OnTable(TableBusinessEvent);
            Delete.Index("IX_JournalLine_AccountRecordId").IfExists().OnTable(TableJournalLine);
            Delete.Index("IXC_BusinessEventLine_ParentBusinessEventId").IfExists().OnTable(TableBusinessEventLine);
        }
    }
}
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
            string journalItemsQuery = "SELECT JT.BusinessEventId, JT.ForeignCurrencyId, JL.AccountRecordId, JL.Amount, JL.AmountForeign, JL.IsCredit FROM JournalTransaction as JT join JournalLine as JL on JT.RecordId = JL.JournalTransactionRecordId WHERE JT.ForeignCurrencyId IS NOT NULL AND JL.AccountRecordId IN (" + tradeDebitorsAccountRecordId + "," + tradeCreditorsAccountRecordId + ")";

            var allBusinessEvents = processor.ExecuteQuery<BusinessEvent>(businessEventQuery).ToArray();
            var cardBalanceForeigns = processor.ExecuteQuery<CardBalanceForeign>(cardBalanceForeignQuery);
            var accountBalanceForeigns = processor.ExecuteQuery<AccountBalanceForeign>(accountBalanceForeignQuery);
            var allJournalLines = processor.ExecuteQuery<JournalLine>(journalItemsQuery);

            foreach (var listItem in cardBalanceForeigns)
            {
                var cardId = listItem.CardId;
                var foreignCurrencyId = listItem.ForeignCurrencyId;

                listItem.CurrentBalanceForeign = 0.00m;
                var businessEvents = allBusinessEvents.Where(a => a.CardId == cardId && a.ForeignCurrencyId == foreignCurrencyId);

                foreach (var businessEvent in businessEvents)
                {
                    switch (businessEvent.Type)
                    {
                        case 6:
                        case 7:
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

            foreach (var accountBalanceForeign in accountBalanceForeigns)
            {
                int accountId = accountBalanceForeign.AccountId;
                int foreignCurrencyId = accountBalanceForeign.ForeignCurrencyId;

                var journalLines = allJournalLines.Where(j => j.AccountRecordId == accountId && j.ForeignCurrencyId == foreignCurrencyId);
                foreach (var jounalLine in journalLines)
                {
                    decimal amount = jounalLine.AccountRecordId == tradeCreditorsAccountRecordId ? jounalLine.Amount : -jounalLine.Amount;
                    accountBalanceForeign.CurrentBalanceLocal += jounalLine.IsCredit ? amount : -amount;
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
