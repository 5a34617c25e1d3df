/*
 * Declares migration 102, which gives ActivitySlip and TimesheetEntry a UID column through the
 * base class helper AddUidColumnToTable. The data, constraint and drop steps are empty.
 */
using FluentMigrator;
using JetBrains.Annotations;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0102
{
    [Migration(0102)]
    [UsedImplicitly]
    public class V102Upgrade : VersionUpgrade
    {
        private const string DbTableActivitySlip = "ActivitySlip";
        private const string DbTableTimesheetEntry = "TimesheetEntry";

        protected override void AddNewSchema()
        {
            AddUidColumnToTable(DbTableActivitySlip);
            AddUidColumnToTable(DbTableTimesheetEntry);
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
