namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0128;

//no version change, only included to resolve the build/deployment issue.
[Migration(129)]
public class V129Upgrade : VersionUpgrade
{
    protected override void AddNewSchema()
    {
    }

    protected override void AlterData()
    {
        // Read-only query, so this migration has one step to run and changes no rows.
        Execute.Sql("select top(1) * from DbVersionInfo");
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
