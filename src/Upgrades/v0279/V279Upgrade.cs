/*
 * Adds a nullable TransactionSource column to BusinessEvent and back-fills it for events of type
 * 11 and 12. Events with a TransactionUID get 2, and those without one get 0. Events of any other
 * type keep null.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0279
{
    [Migration(279)]
    public class V279Upgrade : VersionUpgrade
    {
        public const string BusinessEventTable = "BusinessEvent";
        public const string TransactionSourceColumn = "TransactionSource";
        public const string TransactionUidColumn = "TransactionUID";
        public const string TypeColumn = "Type";
        public const int TransactionSourceOipValue = 2;
        public const int TransactionSourceManualValue = 0;

        protected override void AddNewSchema()
        {
            Alter.Table(BusinessEventTable)
                .AddColumn(TransactionSourceColumn).AsInt32().Nullable();
        }

        /// <summary>
        /// The two updates split the type 11 and 12 rows by whether TransactionUID is null, so they
        /// cover disjoint rows and their order does not matter.
        /// </summary>
        protected override void AlterData()
        {
            // Set TransactionSource based on business event type
            Execute.Sql($"UPDATE {BusinessEventTable} " +
                        $"SET {TransactionSourceColumn} = {TransactionSourceOipValue} " +
                        $"WHERE {TransactionUidColumn} IS NOT NULL AND {TypeColumn} IN (11, 12)");

            Execute.Sql($"UPDATE {BusinessEventTable} " +
                        $"SET {TransactionSourceColumn} = {TransactionSourceManualValue} " +
                        $"WHERE {TransactionUidColumn} IS NULL AND {TypeColumn} IN (11, 12)");
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
