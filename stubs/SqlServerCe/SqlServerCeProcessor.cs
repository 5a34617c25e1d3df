// Stand-in for the SQL Server CE processor: SQL CE is Windows-only and FluentMigrator 8 has no
// processor for it. Registered under the id "SqlServerCe" (its DatabaseType), it hands the work to
// a SQLite file ("Data Source=<file>") through FluentMigrator's SQLite generator and processor and
// Microsoft.Data.Sqlite, and maps to SQLite only the SQL CE statements and features that SQLite
// lacks and the upgrades' SqlCe path sends (SqlCeToSQLite.cs). What SQLite can't alter (a column's
// type, foreign keys, default constraints) it skips, as FluentMigrator's SQLite generator does.
using System;
using System.Data;
using FluentMigrator.Expressions;
using FluentMigrator.Model;
using FluentMigrator.Runner.Generators;
using FluentMigrator.Runner.Generators.SQLite;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors.SQLite;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace FluentMigrator.Runner.Processors.SqlServer
{
    public class SqlServerCeProcessor : SQLiteProcessor
    {
        public SqlServerCeProcessor(SQLiteDbFactory factory, ILogger<SQLiteProcessor> logger, IOptionsSnapshot<ProcessorOptions> options,
            IConnectionStringAccessor connectionStringAccessor, IServiceProvider serviceProvider)
            : base(factory, new SQLiteGenerator(new SqlCeQuoter(), new SQLiteTypeMap(), new OptionsWrapper<GeneratorOptions>(new GeneratorOptions())),
                logger, options, connectionStringAccessor, serviceProvider, new SqlCeQuoter())
        {
        }

        public override string DatabaseType => "SqlServerCe";

        protected override IDbCommand CreateCommand(string commandText, IDbConnection connection, IDbTransaction transaction)
        {
            return base.CreateCommand(SqlCeToSQLite.Translate(commandText), connection, transaction);
        }

        public override void Process(PerformDBOperationExpression expression)
        {
            EnsureConnectionIsOpen();
            expression.Operation?.Invoke(DbCommandProxy.Wrap(Connection, Transaction, SqlCeToSQLite.Translate), Transaction);
        }

        /// <summary>SQLite can't add a column whose default is an expression: it adds it without one and fills it.</summary>
        public override void Process(CreateColumnExpression expression)
        {
            if (!(expression.Column.DefaultValue is SystemMethods.NewGuid))
            {
                base.Process(expression);
                return;
            }

            var column = (ColumnDefinition)expression.Column.Clone();
            column.DefaultValue = new ColumnDefinition.UndefinedDefaultValue();
            column.IsNullable = true;
            base.Process(new CreateColumnExpression { SchemaName = expression.SchemaName, TableName = expression.TableName, Column = column });
            Execute($"UPDATE [{expression.TableName}] SET [{column.Name}] = {SqlCeQuoter.NewGuid}");
        }

        /// <summary>Rows with the value types that SQL CE gives for the columns' declared types.</summary>
        public override DataSet Read(string template, params object[] args)
        {
            EnsureConnectionIsOpen();
            using var command = CreateCommand(string.Format(template, args));
            using var reader = (SqliteDataReader)command.ExecuteReader();
            var table = new DataTable();
            for (var i = 0; i < reader.FieldCount; i++)
                table.Columns.Add(reader.GetName(i), typeof(object));
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (var i = 0; i < reader.FieldCount; i++)
                    values[i] = reader.IsDBNull(i) ? DBNull.Value : ReadValue(reader, i);
                table.Rows.Add(values);
            }

            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }

        private static object ReadValue(SqliteDataReader reader, int ordinal)
        {
            var declared = reader.GetDataTypeName(ordinal).ToUpperInvariant();
            if (declared.StartsWith("DATETIME"))
                return reader.GetDateTime(ordinal);
            if (declared.StartsWith("UNIQUEIDENTIFIER"))
                return reader.GetGuid(ordinal);
            if (declared.StartsWith("BIT") || declared.StartsWith("BOOL"))
                return reader.GetBoolean(ordinal);
            if (declared.StartsWith("NUMERIC") || declared.StartsWith("DECIMAL") || declared.StartsWith("MONEY"))
                return reader.GetDecimal(ordinal);
            var value = reader.GetValue(ordinal);
            return value is long number && number >= int.MinValue && number <= int.MaxValue ? (int)number : value;
        }
    }

    /// <summary>The SQLite quoter, with SQL CE's NEWID() default.</summary>
    public class SqlCeQuoter : SQLiteQuoter
    {
        internal const string NewGuid = "(lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(6))))";

        public override string FormatSystemMethods(SystemMethods value)
        {
            return value == SystemMethods.NewGuid ? NewGuid : base.FormatSystemMethods(value);
        }
    }
}

namespace FluentMigrator.Runner
{
    using FluentMigrator.Runner.Processors.SqlServer;

    public static class SqlServerCeRunnerBuilderExtensions
    {
        /// <summary>Adds the SQL Server CE processor (here: the stand-in over SQLite).</summary>
        public static IMigrationRunnerBuilder AddSqlServerCe(this IMigrationRunnerBuilder builder)
        {
            builder.Services.AddScoped<SQLiteDbFactory>()
                .AddScoped<SqlServerCeProcessor>()
                .AddScoped<IMigrationProcessor>(sp => sp.GetRequiredService<SqlServerCeProcessor>());
            return builder;
        }
    }
}
