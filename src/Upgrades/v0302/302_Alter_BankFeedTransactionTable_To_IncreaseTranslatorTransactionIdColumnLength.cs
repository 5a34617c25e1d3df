/*
 * Widens BankFeedTransaction.TranslatorTransactionId to a nullable string of length 1020. It drops
 * the column's index, alters the column and then recreates the index, following the base Up order
 * of AddNewSchema, AlterData and ApplyConstraints.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0302
{
    [Migration(302)]
    public class V302Upgrade : VersionUpgrade
    {
        public const String
            BankFeedTransactionTable = "BankFeedTransaction",
            TranslatorTransactionIdColumn = "TranslatorTransactionId",
            TranslatorTransactionIdIndex = "IX_BankFeedTransaction_TranslatorTransactionId";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // IfExists keeps the drop from failing on databases that lack the index. The index is
            // recreated under the same name in ApplyConstraints, after the column change.
            this.Delete
                .Index(TranslatorTransactionIdIndex)
                .IfExists()
                .OnTable(BankFeedTransactionTable);
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            this.Alter.Column(TranslatorTransactionIdColumn)
                .OnTable(BankFeedTransactionTable)
                .AsString(1020)
                .Nullable();
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
            this.Create.Index(TranslatorTransactionIdIndex)
                .OnTable(BankFeedTransactionTable)
                .OnColumn(TranslatorTransactionIdColumn);
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {

        }
    }
}
