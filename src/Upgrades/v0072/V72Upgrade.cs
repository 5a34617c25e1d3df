using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0072;

/// <summary>
/// FluentMigrator runs migrations in ascending version order, so this runs after version 71 and
/// before version 73.
/// </summary>
[Migration( 72 )]
public class V72Upgrade : VersionUpgrade
{
    /// <summary>
    /// These names must match existing tables exactly. Apart from DataValidation, every table here
    /// already exists, and creating an index on a missing table fails the upgrade.
    /// </summary>
    private const string Db_Table_DataValidation = "DataValidation";
    private const string Db_Table_ItemAutoBuild = "ItemAutoBuild";
    private const string Db_Table_JobBalance = "JobBalance";
    private const string Db_Table_SaleOrder = "SaleOrder";
    private const string Db_Table_SaleOrderLine = "SaleOrderLine";
    private const string Db_Table_SaleOrderProperty = "SaleOrderProperty";
    private const string Db_Table_SaleQuote = "SaleQuote";
    private const string Db_Table_SaleQuoteLine = "SaleQuoteLine";
    private const string Db_Table_SaleQuoteProperty = "SaleQuoteProperty";
    private const string Db_Column_TableIdentifier = "TableIdentifier";
    /// <summary>
    /// The three hash columns share the base class's 32-byte binary type and are not nullable, so
    /// every DataValidation row must supply all three.
    /// </summary>
    private const string Db_Column_SeedHash = "SeedHash";
    private const string Db_Column__FinalHash = "FinalHash";
    private const string Db_Column_Hash = "Hash";
    /// <summary>
    /// These must be existing column names on the tables they are indexed on. A misspelt name makes
    /// index creation fail.
    /// </summary>
    private const string Db_Column_BuiltInventoriedItemId = "BuiltInventoriedItemId";
    private const string Db_Column_JobId = "JobId";
    private const string Db_Column_AccountId = "AccountId";
    private const string Db_Column_DateOccurred = "DateOccurred";
    private const string Db_Column_Status = "Status";
    private const string Db_Column_ParentSaleOrderId = "ParentSaleOrderId";
    private const string Db_Column_SaleOrderId = "SaleOrderId";
    private const string Db_Column_ParentSaleQuoteId = "ParentSaleQuoteId";
    private const string Db_Column_SaleQuoteId = "SaleQuoteId";

    /// <summary>
    /// Only DataValidation is new. Every other step adds an index to an existing table and leaves
    /// its columns and rows unchanged.
    /// </summary>
    protected override void AddNewSchema()
    {
        // Create DataValidation table
        Create.Table( Db_Table_DataValidation )
              .WithCommonColumns()
              .WithColumn( Db_Column_TableIdentifier ).AsInt32().NotNullable().Unique()
              .WithColumn( Db_Column_SeedHash ).AsCustom( Binary_Column_32_Bytes ).NotNullable()
              .WithColumn( Db_Column__FinalHash ).AsCustom( Binary_Column_32_Bytes ).NotNullable()
              .WithColumn( Db_Column_Hash ).AsCustom( Binary_Column_32_Bytes ).NotNullable();

        // Create a unique index on TableIdentifier
        Create.Index( "UQ__DataValidation__0000000000002028" )
              .OnTable( Db_Table_DataValidation )
              .OnColumn( Db_Column_TableIdentifier ).Ascending()
              .WithOptions()
              .Unique();

        // Create indexes on foreign key columns to improve query performance
        // Index on ItemAutoBuild.BuiltInventoriedItemId column - used for finding which autobuild an item is used in
        Create.Index( "IX_ItemAutoBuild_BuiltInventoriedItemId" )
              .OnTable( Db_Table_ItemAutoBuild )
              .OnColumn( Db_Column_BuiltInventoriedItemId ).Ascending();

        // Indexes on JobBalance - composite index on JobId and AccountId for efficient gross profit calculations
        Create.Index( "IX_JobBalance_JobId_AccountId" )
              .OnTable( Db_Table_JobBalance )
              .OnColumn( Db_Column_JobId ).Ascending()
              .OnColumn( Db_Column_AccountId ).Ascending();

        // Indexes on SaleOrder - composite index on DateOccurred and Status for efficient filtering and sorting
        Create.Index( "IX_SaleOrder_DateOccurred_Status" )
              .OnTable( Db_Table_SaleOrder )
              .OnColumn( Db_Column_DateOccurred ).Ascending()
              .OnColumn( Db_Column_Status ).Ascending();

        // Index on SaleOrderLine.ParentSaleOrderId column - used for queries filtering lines by order
        Create.Index( "IX_SaleOrderLine_ParentSaleOrderId" )
              .OnTable( Db_Table_SaleOrderLine )
              .OnColumn( Db_Column_ParentSaleOrderId ).Ascending();

        // Index on SaleOrderProperty.SaleOrderId column - used for queries filtering properties by order
        Create.Index( "IX_SaleOrderProperty_SaleOrderId" )
              .OnTable( Db_Table_SaleOrderProperty )
              .OnColumn( Db_Column_SaleOrderId ).Ascending();

        // Indexes on SaleQuote - composite index on DateOccurred and Status for efficient filtering and sorting
        Create.Index( "IX_SaleQuote_DateOccurred_Status" )
              .OnTable( Db_Table_SaleQuote )
              .OnColumn( Db_Column_DateOccurred ).Ascending()
              .OnColumn( Db_Column_Status ).Ascending();

        // Index on SaleQuoteLine.ParentSaleQuoteId column - used for queries filtering lines by quote
        Create.Index( "IX_SaleQuoteLine_ParentSaleQuoteId" )
              .OnTable( Db_Table_SaleQuoteLine )
              .OnColumn( Db_Column_ParentSaleQuoteId ).Ascending();

        // Index on SaleQuoteProperty.SaleQuoteId column - used for queries filtering properties by quote
        Create.Index( "IX_SaleQuoteProperty_SaleQuoteId" )
              .OnTable( Db_Table_SaleQuoteProperty )
              .OnColumn( Db_Column_SaleQuoteId ).Ascending();
    }

    /// <summary>
    /// No data step is needed. DataValidation starts empty, and the new indexes are built from the
    /// rows already present.
    /// </summary>
    protected override void AlterData() { }

    /// <summary>
    /// TableIdentifier's uniqueness is already set when the table is created, so no further
    /// constraint is added here.
    /// </summary>
    protected override void ApplyConstraints() { }

    protected override void DropObsoleteSchema() { }
}
