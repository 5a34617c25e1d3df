/*
 * Declares migration 104, which gives TaxTable a uniquely indexed UID column and gives Card
 * indexed Created and LastModified timestamp columns. The data, constraint and drop steps are
 * empty.
 */
using System;
using FluentMigrator;
using FluentMigrator.Runner;
using JetBrains.Annotations;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0104
{
    [Migration(0104)]
    [UsedImplicitly]
    public class V104Upgrade : VersionUpgrade
    {
        private const string DbTableTaxTable = "TaxTable";
        private const string DbTableCard = "Card";
        private const string DbColumnUid = "UID";

        protected override void AddNewSchema()
        {
            AddColumnsToTable(DbTableTaxTable);            
            AddTimestampColumnsToTable(DbTableCard);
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

        private void AddColumnsToTable(string tableName)
        {
            // The column is added as non-nullable with a NewGuid default, so every existing row is
            // filled with its own GUID before the column is relaxed.
            Alter.Table(tableName)
                .AddColumn(DbColumnUid).AsGuid().NotNullable().WithDefaultValue(SystemMethods.NewGuid);

            // Raw SQL then makes UID nullable. Only nullability changes, so the default added
            // above stays on the column.
            Execute.Sql($"ALTER TABLE [{tableName}] ALTER COLUMN [{DbColumnUid}] uniqueidentifier NULL");

            // Because the index is unique, SQL Server lets at most one row hold NULL in UID.
            Create.Index($"UQ_{tableName}_{DbColumnUid}")
              .OnTable(tableName)
              .OnColumn(DbColumnUid).Ascending()
              .WithOptions().Unique().NonClustered();
        }

        private void AddTimestampColumnsToTable(string tableName)
        {
            AddTimeStampColumn(tableName, "Created");
            AddTimeStampColumn(tableName, "LastModified");
        }

        private void AddTimeStampColumn(string tableName, string columnName)
        {
            // Existing Card rows receive 1970-01-01, because the column is non-nullable with that
            // default.
            Alter.Table(tableName)
            .AddColumn(columnName).AsDateTime().NotNullable().WithDefaultValue(new DateTime(1970, 1, 1));

            Create.Index($"IX_{tableName}_{columnName}")
            .OnTable(tableName)
            .OnColumn(columnName).Ascending()
            .WithOptions().NonClustered();
        }
    }
}
