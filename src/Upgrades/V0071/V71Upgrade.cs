/*
 * Migration 71 adds two lookup indexes to ActivitySlip, rewrites the Administrator role's
 * description and seeds eight more system roles into Role. Schema work sits in AddNewSchema and
 * row changes in AlterData, while the constraint and drop steps are empty overrides.
 */
using System.Data;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0071;

/// <summary>
/// FluentMigrator applies migrations in ascending version order, so this runs after any
/// lower-numbered migration and before 72.
/// </summary>
[Migration( 71 )]
public class V71Upgrade : VersionUpgrade
{
    private const string RoleTable = "Role";
    private const string ActivitySlipTable = "ActivitySlip";
    /// <summary>
    /// Used only as the Where value, so it must equal the stored Name of the row to update.
    /// </summary>
    private const string AdministratorString = "Administrator";

    protected override void AddNewSchema()
    {
        Create.Index( "IX_ActivitySlip_ActivityId" )
            .OnTable( ActivitySlipTable )
            .OnColumn( "ActivityId" ).Ascending();

        // Column order matters in this composite index: it serves lookups on Date alone or on Date
        // with ProviderCardId, but not on ProviderCardId alone.
        Create.Index( "IX_ActivitySlip_DateProviderID" )
              .OnTable( ActivitySlipTable )
              .OnColumn( "Date" ).Ascending()
              .OnColumn( "ProviderCardId" ).Ascending();
    }

    protected override void AlterData()
    {
        // Rows are matched by exact Name; if no role is named Administrator, the update changes
        // nothing and the migration still carries on.
        Update.Table( RoleTable ).Set( new
        {
            Description = "Full Access to all functions and all setup options"
        } ).Where( new
        {
            Name = AdministratorString
        } );

        // Each insert supplies only Name, Description and IsSystem, so every other Role column
        // must accept a default or null for the row to go in; all eight rows set IsSystem to true.
        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Accountant/Bookkeeper",
                  Description         = "Full Access to all functions and most setup options",
                  IsSystem            = true
              } );

        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Sales",
                  Description         = "Full Access to all Sales functions",
                  IsSystem            = true
              } );

        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Purchases",
                  Description         = "Full Access to all Purchases functions",
                  IsSystem            = true
              } );

        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Payroll",
                  Description         = "Full Access to all Payroll functions",
                  IsSystem            = true
              } );

        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Time Billing",
                  Description         = "Full Access to all Time Billing functions",
                  IsSystem            = true
              } );

        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Inventory management",
                  Description         = "Full Access to all Inventory functions",
                  IsSystem            = true
              } );

        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Banking",
                  Description         = "Full Access to all Banking functions",
                  IsSystem            = true
              } );

        Insert.IntoTable( RoleTable )
              .Row( new
              {
                  Name                = "Cards",
                  Description         = "Full Access to all Cards functions",
                  IsSystem            = true
              } );
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
