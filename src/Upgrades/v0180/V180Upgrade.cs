/*
 * Upgrades the database to migration version 180. It adds a UseHybridLayout flag to
 * CompanyPreferences and a nullable five-character UnitOfMeasure column to ten line and
 * line-template tables. It also creates a UnitOfMeasure table and seeds it with two names. Schema
 * changes live in AddNewSchema, while the seed rows go in through a processor callback registered
 * in AlterData; ApplyConstraints and DropObsoleteSchema are left empty.
 */
using System;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using VALNEVIK.Huxley.DataUpgrader.Upgrades;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0180
{
    /// <summary>
    /// FluentMigrator orders migrations by this number and records it once applied, so it must stay
    /// unique and above the versions before it.
    /// </summary>
    [Migration(180)]
    public class V180Upgrade : VersionUpgrade
    {
        public const string BusinessEventLineTable = "BusinessEventLine";
        public const string BusinessEventLineTemplateTable = "BusinessEventLineTemplate";
        public const string PurchaseOrderLineTable = "PurchaseOrderLine";
        public const string PurchaseOrderLineTemplateTable = "PurchaseOrderLineTemplate";
        public const string PurchaseQuoteLineTable = "PurchaseQuoteLine";
        public const string PurchaseQuoteLineTemplateTable = "PurchaseQuoteLineTemplate";
        public const string SaleOrderLineTable = "SaleOrderLine";
        public const string SaleOrderLineTemplateTable = "SaleOrderLineTemplate";
        public const string SaleQuoteLineTable = "SaleQuoteLine";
        public const string SaleQuoteLineTemplateTable = "SaleQuoteLineTemplate";
        public const string UnitOfMeasureColumn = "UnitOfMeasure";
        
        public const string CompanyPreferencesTable = "CompanyPreferences";
        public const string UseHybridLayoutColumn = "UseHybridLayout";
        
        public const string UnitOfMeasureTable = "UnitOfMeasure";
        public const string NameColumn = "Name";

        protected override void AddNewSchema()
        {
            Alter.Table(CompanyPreferencesTable)
                .AddColumn(UseHybridLayoutColumn).AsBoolean().WithDefaultValue(false);
            
            // Nullable means existing line rows take NULL rather than needing a unit, and the
            // length of 5 matches the Name column of the new UnitOfMeasure table, so any name
            // stored there fits in each of these line columns.
            Alter.Table(BusinessEventLineTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(BusinessEventLineTemplateTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(PurchaseOrderLineTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(PurchaseOrderLineTemplateTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(PurchaseQuoteLineTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(PurchaseQuoteLineTemplateTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(SaleOrderLineTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(SaleOrderLineTemplateTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(SaleQuoteLineTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();
            Alter.Table(SaleQuoteLineTemplateTable).AddColumn(UnitOfMeasureColumn).AsString(5).Nullable();

            Create.Table(UnitOfMeasureTable)
                .WithCommonColumns()
                .WithColumn(NameColumn).AsString(5).NotNullable();
            
            // The index targets ChangeCtr_Column on the table created just above, so it has to
            // come after Create.Table; it is built in descending order.
            AddIndex(UnitOfMeasureTable, ChangeCtr_Column).Descending();
        }

        protected override void AlterData()
        {
            // The seed insert is passed as a method taking an IMigrationProcessor rather than run
            // here, and it needs the UnitOfMeasure table from AddNewSchema to exist by the time it
            // executes.
            Task.Add(GenerateUnitOfMeasure);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private static void GenerateUnitOfMeasure(IMigrationProcessor processor)
        {
            // UNION ALL turns the two SELECTs into two rows, 'QTY' and 'HRS', each three
            // characters long and so within the five-character Name limit; only Name is supplied,
            // so every other column of the table has to accept a default.
            const string commandFormat = "INSERT INTO [UnitOfMeasure] ([Name]) SELECT 'QTY' UNION ALL SELECT 'HRS';";

            // The format string holds no placeholders, so string.Format returns it unchanged.
            processor.ExecuteNonQuery(string.Format(commandFormat));
        }
    }
}
