/*
 * Migration 75 adds an optional EmailAddress column to User, sized by the shared
 * Default_String_Size; since it is nullable, existing users carry on with no address and no data
 * step is needed.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0075;

[Migration( 75 )]
public class V75Upgrade : VersionUpgrade
{
    private const string Db_Table_User = "User";
    private const string Db_Column_EmailAddress = "EmailAddress";

    protected override void AddNewSchema()
    {
        Alter.Table( Db_Table_User )
             .AddColumn( Db_Column_EmailAddress ).AsString( Default_String_Size )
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
