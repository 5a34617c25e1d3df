/*
 * Gives FluentMigrator table definitions a shared column pair: an identity integer primary key and
 * a change counter.
 */
using FluentMigrator.Builders.Create.Table;

namespace VALNEVIK.Huxley.DataUpgrader.Extensions
{
    internal static class MigrationExtensions
    {
        public static ICreateTableColumnOptionOrWithColumnSyntax WithCommonColumns(this ICreateTableWithColumnSyntax tableWithColumnSyntax)
        {
            // ChangeCtr uses the SQL Server rowversion type, which the database itself updates
            // whenever the row changes.
            return tableWithColumnSyntax.WithColumn("RecordID").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("ChangeCtr").AsCustom("rowversion").NotNullable();
        }
    }
}
