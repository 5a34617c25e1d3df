/*
 * Migration 94 applies the AddUidColumnToTable extension to the Job, JobRegister and Item tables,
 * as migration 91 does for its tables, and leaves its other steps empty.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0094
{
    using FluentMigrator;

    using VALNEVIK.Huxley.DataUpgrader.Extensions;

    [Migration(94)]
    public class V94Upgrade : VersionUpgrade
    {
        private const string DbTableJob = "Job";

        private const string DbTableJobRegister = "JobRegister";

        private const string DbTableItem = "Item";

        protected override void AddNewSchema()
        {
            // One call per table constant; covering another table takes a new constant and one
            // more call.
            this.AddUidColumnToTable(DbTableJob);
            this.AddUidColumnToTable(DbTableJobRegister);
            this.AddUidColumnToTable(DbTableItem);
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
