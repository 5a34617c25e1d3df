/*
 * Migration 77 adds the CheckedInOutReadOnly flag to Licence as a required boolean.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0077;

[Migration( 77 )]
public class V77Upgrader : VersionUpgrade
{
    private const string Db_Table_Licence = "Licence";
    private const string Db_Column_CheckedInOutReadOnly = "CheckedInOutReadOnly";

    protected override void AddNewSchema()
    {
        // The default of false is what lets a non-null column be added to a table that already has
        // rows: each existing licence gets false instead of the change failing.
        Alter.Table( Db_Table_Licence )
             .AddColumn( Db_Column_CheckedInOutReadOnly ).AsBoolean()
             .NotNullable()
             .WithDefaultValue( false );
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
