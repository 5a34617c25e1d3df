using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0204
{
    /// <summary>
    /// Has no steps. Applying it only records version 204 as done.
    /// </summary>
    [Migration(204)]
    public class V204Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Do not run any queries or do inserts/updates/deletes in the schema migrations.
        /// These including DDL (Create, alter, rename table).
        /// These migrations run in SQLCE and remote databases shouldn't take advantages of business rules because
        /// code to insert into those tables may have changed in the actual application.
        /// </summary>
        protected override void AddNewSchema()
        {
        }
        /// <summary>
        /// Run all queries and inserts/updates/deletes here but do not do any DDL such as Alter or Create tables.  
        /// </summary>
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
