/*
 * Migration 238 makes AccountRegister hold at most one row per AccountId, Year and Month. It drops
 * the unique index if present, then queues two raw SQL steps: one deletes duplicates, the other
 * creates the unique index. Its other three steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0238
{
    [Migration(238)]
    public class V238Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Keeps the lowest RecordID in each AccountId, Year and Month group. For example, two rows
        /// with RecordID 5 and 9 for the same account, year and month leave 5 and delete 9.
        /// </summary>
        public const string DeleteDuplicateSQLQuery = "DELETE FROM AccountRegister WHERE RecordID NOT IN (SELECT Min(RecordID) FROM AccountRegister GROUP BY Year, Month, AccountId)";
        public const string CreateUniqueIndexQuery = "CREATE UNIQUE INDEX [UQ_AccountRegister_AccountID_Year_Month] ON [AccountRegister] ([AccountId] ASC, [Year] ASC, [Month] ASC)";
        /// <summary>
        /// Must match the index name inside CreateUniqueIndexQuery, or the drop above would miss
        /// the index that the query creates.
        /// </summary>
        public const string UX_AccountRegister_Key = "UQ_AccountRegister_AccountID_Year_Month";
        public const string AccountRegisterTable = "AccountRegister";

        protected override void AddNewSchema()
        {
            // Drop index if exists
            Delete.Index(UX_AccountRegister_Key).IfExists().OnTable(AccountRegisterTable);

            // Delete duplicates and create unique index
            Task.Add(DeleteDuplicateAccountRegister);
            // Must run after the duplicate delete, because CREATE UNIQUE INDEX fails while any
            // repeated AccountId, Year and Month remains.
            Task.Add(CreateUniqueIndexOnAccountRegister_AccountId_Year_Month);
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

        private static void DeleteDuplicateAccountRegister(FluentMigrator.IMigrationProcessor processor)
        {
            processor.ExecuteNonQuery(DeleteDuplicateSQLQuery);
        }

        private static void CreateUniqueIndexOnAccountRegister_AccountId_Year_Month(FluentMigrator.IMigrationProcessor processor)
        {
            processor.ExecuteNonQuery(CreateUniqueIndexQuery);
        }
    }
}
