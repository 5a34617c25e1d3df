/*
 * Migration 230 makes sure CompanyDefaultAccount has rows for account indexes 37 and 38. Each
 * missing row is inserted with no account and IsNeeded 0. The two checks run as separate Task
 * steps, income first, through CreateLinkedAccountIfNecessary.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0230
{
    [Migration(230)]
    public class V230Upgrade : VersionUpgrade
    {
        private const string PersonalIncomeLinkedAccountQuery = "SELECT * FROM [CompanyDefaultAccount] WHERE [AccountIndex] = 37";
        private const string CreatePersonalIncomeLinkedAccount = "INSERT INTO [CompanyDefaultAccount] ([AccountIndex],[AccountRecordId],[IsNeeded]) VALUES (37,NULL,0);";

        private const string PersonalExpenseLinkedAccountQuery = "SELECT * FROM [CompanyDefaultAccount] WHERE [AccountIndex] = 38";
        private const string CreatePersonalExpenseLinkedAccount = "INSERT INTO [CompanyDefaultAccount] ([AccountIndex],[AccountRecordId],[IsNeeded]) VALUES (38,NULL,0);";

        protected override void AddNewSchema()
        {
        }

        protected override void AlterData()
        {
            Task.Add((processor) => { CreateLinkedAccountIfNecessary(processor, PersonalIncomeLinkedAccountQuery, CreatePersonalIncomeLinkedAccount); });
            Task.Add((processor) => { CreateLinkedAccountIfNecessary(processor, PersonalExpenseLinkedAccountQuery, CreatePersonalExpenseLinkedAccount); });
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        /// <summary>
        /// Runs the select and inserts only when its first result table is empty. Existing rows,
        /// even several for the same index, are left as they are, and a rerun inserts nothing.
        /// </summary>
        private static void CreateLinkedAccountIfNecessary(IMigrationProcessor processor, string query, string execute)
        {
            var dataset = processor.Read(query);

            if (dataset.Tables[0].Rows.Count == 0)
            {
                processor.ExecuteNonQuery(execute);
            }
        }
    }
}
