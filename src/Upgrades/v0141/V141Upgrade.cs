/*
 * Adds a nullable integer column to the version-info table as migration 141; the data, constraint
 * and drop phases do nothing.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Upgrades;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0141
{
    [Migration(141)]
    public class V141Upgrade : VersionUpgrade
    {
        public const string DbVersionInfoTable = "DbVersionInfo";

        public const string FeatureSetMaskColumn = "FeatureSetMask";

        protected override void AddNewSchema()
        {
            // The 0 default is used by inserts that omit the column.
            Alter.Table(DbVersionInfoTable).AddColumn(FeatureSetMaskColumn).AsInt32().Nullable().WithDefaultValue(0);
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
