/*
 * Adds a nullable DateTime column named TransactionCreatedAt to BankFeedTransaction in
 * AddNewSchema, leaving the other three steps empty.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0324
{
    [Migration(324)]
    public class V324Upgrade : VersionUpgrade
    {
        public const String
            BankFeedTransactionTableName     = "BankFeedTransaction",
            TransactionCreatedAtColumnName   = "TransactionCreatedAt";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // With no default and Nullable set, rows that already exist hold NULL here, so code
            // reading this column must handle a missing value.
            this.Alter.Table(BankFeedTransactionTableName)
                .AddColumn(TransactionCreatedAtColumnName)
                .AsDateTime()
                .Nullable();
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {

        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {

        }
    }
}
