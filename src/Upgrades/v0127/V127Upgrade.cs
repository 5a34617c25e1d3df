/*
 * Adds a uid column and the timestamp columns to the Role table through shared helpers, with no
 * data changes.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0127;

[Migration(127)]
public class V127Upgrade : VersionUpgrade
{
    protected override void AddNewSchema()
    {
        AddUidColumnToTable("Role");
        AddTimestampColumnsToTable("Role");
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
