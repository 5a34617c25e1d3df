/*
 * Migration 225 makes sure CompanyDefaultAccount has a row with AccountIndex 25. When none exists
 * it inserts one with no linked account and IsNeeded 0, and it makes no schema changes.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0225
{
    [Migration(225)]
    public class V225Upgrade : VersionUpgrade
    {
        public const string LinkedAccountQuery = @"SELECT * FROM [CompanyDefaultAccount] WHERE [AccountIndex]=25";
        /// <summary>
        /// Inserts AccountRecordId as NULL and IsNeeded as 0, which leaves the account unassigned.
        /// </summary>
        public const string CreateLinkedAccount = "INSERT INTO [CompanyDefaultAccount] ([AccountIndex],[AccountRecordId],[IsNeeded]) VALUES (25,NULL,0);";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
        }

        /// <summary>
        /// Alter Data
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            // The method is queued on Task and receives the processor that does both the read and
            // the insert.
            Task.Add(CreateLinkedAccountIfNecessary);
        }

        /// <summary>
        /// Apply constraints
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }

        private static void CreateLinkedAccountIfNecessary(IMigrationProcessor processor)
        {
            var accountNeeded = processor.Read(LinkedAccountQuery);
            // The insert runs only when no row exists, so running the task again adds no
            // duplicate. If several rows already exist, nothing changes.
            if (accountNeeded.Tables[0].Rows.Count == 0)
            {
                processor.ExecuteNonQuery(CreateLinkedAccount);
            }
        }
    }
}
