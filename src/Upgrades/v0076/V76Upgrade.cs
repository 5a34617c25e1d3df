/*
 * Migration 76 creates the SavedSelectedItem table, pairing a required Name with a required
 * integer SelectedItemId alongside the shared common columns.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0076;

[Migration( 76 )]
public class V76Upgrade : VersionUpgrade
{
    private const string Db_Table_SavedSelectedItem = "SavedSelectedItem";
    private const string Db_Column_Name = "Name";
    private const string Db_Column_SelectedItemId = "SelectedItemId";

    protected override void AddNewSchema()
    {
        // NotNullable is allowed on both columns here because the table is new and has no existing
        // rows that would need a value.
        Create.Table( Db_Table_SavedSelectedItem )
              .WithCommonColumns()
              .WithColumn( Db_Column_Name ).AsString( Default_String_Size ).NotNullable()
              .WithColumn( Db_Column_SelectedItemId ).AsInt32().NotNullable();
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
