/*
 * Migration 146 adds two tables with the same shape, AccountBalanceForeign and CardBalanceForeign.
 * Each holds common columns from WithCommonColumns, an owner id, a foreign currency id and two
 * decimal balances defaulting to zero. AddNewSchema creates the tables and their indexes.
 * ApplyConstraints then adds foreign keys from each table to Account or Card and to Currency, so
 * the keys are only declared on tables that already exist. The ChangeCtr indexes name a column
 * that the explicit WithColumn calls do not add, so they rely on WithCommonColumns supplying it.
 */
using System;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0146
{
    [FluentMigrator.Migration(146)]
    public class V146Upgrade : VersionUpgrade
    {
        private const string TableAccount = "Account";
        private const string TableAccountBalanceForeign = "AccountBalanceForeign";
        private const string TableCard = "Card";
        private const string TableCardBalanceForeign = "CardBalanceForeign";
        private const string TableCurrency = "Currency";

        private const string ColumnAccountId = "AccountId";
        private const string ColumnCardId = "CardId";
        private const string ColumnForeignCurrencyId = "ForeignCurrencyId";
        private const string ColumnCurrentBalanceForeign = "CurrentBalanceForeign";
        private const string ColumnConversionOpeningBalanceForeign = "ConversionOpeningBalanceForeign";

        /// <summary>
        /// Names for the three indexes on AccountBalanceForeign: owner, currency and change
        /// counter.
        /// </summary>
        private const string IX_AccountBalanceForeign_AccountId = "IX_AccountBalanceForeign_AccountId";
        private const string IX_AccountBalanceForeign_ForeignCurrencyId = "IX_AccountBalanceForeign_ForeignCurrencyId";
        private const string IX_AccountBalanceForeign_ChangeCtr = "IX_AccountBalanceForeign_ChangeCtr";

        private const string IX_CardBalanceForeign_CardId = "IX_CardBalanceForeign_CardId";
        private const string IX_CardBalanceForeign_ForeignCurrencyId = "IX_CardBalanceForeign_ForeignCurrencyId";
        private const string IX_CardBalanceForeign_ChangeCtr = "IX_CardBalanceForeign_ChangeCtr";

        private const string FK_AccountBalanceForeign_Account = "FK_AccountBalanceForeign_Account";
        /// <summary>
        /// The constant's name ends in Currency but its value ends in ForeignCurrency. The
        /// constraint created in the database carries the value, so any later drop must use that
        /// string.
        /// </summary>
        private const string FK_AccountBalanceForeign_Currency = "FK_AccountBalanceForeign_ForeignCurrency";
        private const string FK_CardBalanceForeign_Card = "FK_CardBalanceForeign_Card";
        private const string FK_CardBalanceForeign_ForeignCurrency = "FK_CardBalanceForeign_ForeignCurrency";

        protected override void AddNewSchema()
        {
            // Decimal(19, 3) holds up to 16 integer digits and 3 fraction digits, so
            // 1234567890123456.789 fits. Both balances are non-nullable with a default of 0.0, so
            // an insert that omits them stores zero.
            Create.Table(TableAccountBalanceForeign)
                .WithCommonColumns()
                .WithColumn(ColumnAccountId).AsInt32().NotNullable()
                .WithColumn(ColumnForeignCurrencyId).AsInt32().NotNullable()
                .WithColumn(ColumnCurrentBalanceForeign).AsDecimal(19, 3).NotNullable().WithDefaultValue(0.0m)
                .WithColumn(ColumnConversionOpeningBalanceForeign).AsDecimal(19, 3).NotNullable().WithDefaultValue(0.0m);

            // Only the ChangeCtr index is descending. The AccountId and ForeignCurrencyId indexes
            // are ascending and non-unique, so several rows may share an account or a currency.
            Create.Index(IX_AccountBalanceForeign_ChangeCtr)
                .OnTable(TableAccountBalanceForeign).OnColumn(ChangeCtr_Column).Descending();
            Create.Index(IX_AccountBalanceForeign_AccountId)
                .OnTable(TableAccountBalanceForeign).OnColumn(ColumnAccountId).Ascending();
            Create.Index(IX_AccountBalanceForeign_ForeignCurrencyId)
                .OnTable(TableAccountBalanceForeign).OnColumn(ColumnForeignCurrencyId).Ascending();

            // The card table mirrors the account table column for column, with CardId in place of
            // AccountId.
            Create.Table(TableCardBalanceForeign)
                .WithCommonColumns()
                .WithColumn(ColumnCardId).AsInt32().NotNullable()
                .WithColumn(ColumnForeignCurrencyId).AsInt32().NotNullable()
                .WithColumn(ColumnCurrentBalanceForeign).AsDecimal(19, 3).NotNullable().WithDefaultValue(0.0m)
                .WithColumn(ColumnConversionOpeningBalanceForeign).AsDecimal(19, 3).NotNullable().WithDefaultValue(0.0m);

            Create.Index(IX_CardBalanceForeign_ChangeCtr)
                .OnTable(TableCardBalanceForeign).OnColumn(ChangeCtr_Column).Descending();
            Create.Index(IX_CardBalanceForeign_CardId)
                .OnTable(TableCardBalanceForeign).OnColumn(ColumnCardId).Ascending();
            Create.Index(IX_CardBalanceForeign_ForeignCurrencyId)
                .OnTable(TableCardBalanceForeign).OnColumn(ColumnForeignCurrencyId).Ascending();
        }

        protected override void AlterData()
        {
        }

        /// <summary>
        /// Each key points at RecordId_Column on the target table. Account, Card and Currency must
        /// already have that column as a key the foreign key can reference, or creating the
        /// constraint fails.
        /// </summary>
        protected override void ApplyConstraints()
        {
            // AccountId is non-nullable, so with this key every row must name an existing Account
            // record.
            Create.ForeignKey(FK_AccountBalanceForeign_Account)
                .FromTable(TableAccountBalanceForeign).ForeignColumn(ColumnAccountId)
                .ToTable(TableAccount).PrimaryColumn(RecordId_Column);

            Create.ForeignKey(FK_AccountBalanceForeign_Currency)
                .FromTable(TableAccountBalanceForeign).ForeignColumn(ColumnForeignCurrencyId)
                .ToTable(TableCurrency).PrimaryColumn(RecordId_Column);

            Create.ForeignKey(FK_CardBalanceForeign_Card)
                .FromTable(TableCardBalanceForeign).ForeignColumn(ColumnCardId)
                .ToTable(TableCard).PrimaryColumn(RecordId_Column);

            // Both balance tables reference Currency through the same ForeignCurrencyId column
            // name, under differently named constraints.
            Create.ForeignKey(FK_CardBalanceForeign_ForeignCurrency)
                .FromTable(TableCardBalanceForeign).ForeignColumn(ColumnForeignCurrencyId)
                .ToTable(TableCurrency).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
