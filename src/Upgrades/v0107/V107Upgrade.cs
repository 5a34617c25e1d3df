/*
 * Adds integer status code columns to the two super portal event tables, plus an employee count on
 * the event table; every other phase is empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0107
{
    [Migration(107)]
    public class V107Upgrade : VersionUpgrade
    {
        private const string SuperPortalEventInfoTable = "SuperPortalEventInfo";
        private const string SuperPortalEventLineInfoTable = "SuperPortalEventLineInfo";
        private const string StatusCodeColumn = "StatusCode";
        private const string EmployeeCountColumn = "EmployeeCount";

        protected override void AddNewSchema()
        {
            // Both columns are NOT NULL, so the default of 0 is what fills them on rows already in
            // the table; without a default, adding them to a populated table fails.
            Alter.Table(SuperPortalEventInfoTable)
                .AddColumn(StatusCodeColumn).AsInt32().NotNullable().WithDefaultValue(0)
                .AddColumn(EmployeeCountColumn).AsInt32().NotNullable().WithDefaultValue(0);
            Alter.Table(SuperPortalEventLineInfoTable)
                .AddColumn(StatusCodeColumn).AsInt32().NotNullable().WithDefaultValue(0);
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
