/*
 * Migration 73 adds a nullable LastCheckDate date-time column to Licence; because it accepts null,
 * existing licence rows simply get no value and need no data step, so the other three steps stay
 * empty.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0073;

[Migration( 73 )]
public class V73Upgrade : VersionUpgrade
{
    private const string Db_Table_Licence = "Licence";
    private const string Db_Column_LastCheckDate = "LastCheckDate";

    protected override void AddNewSchema()
    {
        Alter.Table( Db_Table_Licence )
             .AddColumn( Db_Column_LastCheckDate ).AsDateTime()
             .Nullable();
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
