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
        public SqlServerCeProcessor(SQLiteDbFactory factory, SqlServerCeGenerator generator, ILogger<SQLiteProcessor> logger, IOptionsSnapshot<ProcessorOptions> options,
            IConnectionStringAccessor connectionStringAccessor, IServiceProvider serviceProvider)
            : base(factory, generator, logger, options, connectionStringAccessor, serviceProvider, generator.SqlCeQuoter)
        {
            _quoter = generator.SqlCeQuoter;
        }

        private readonly SqlCeQuoter _quoter;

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

        /// <summary>SQLite can't add a column whose default is a function: it adds it without one and fills it.</summary>
        public override void Process(CreateColumnExpression expression)
        {
            if (!(expression.Column.DefaultValue is SystemMethods method))
            {
                base.Process(expression);
                return;
            }

            var column = (ColumnDefinition)expression.Column.Clone();
            column.DefaultValue = new ColumnDefinition.UndefinedDefaultValue();
            column.IsNullable = true;
            base.Process(new CreateColumnExpression { SchemaName = expression.SchemaName, TableName = expression.TableName, Column = column });
            Execute($"UPDATE [{expression.TableName}] SET [{column.Name}] = {_quoter.FormatSystemMethods(method)}");
        }

        // SQL CE names an index within its table, SQLite within the database: where the name is taken
        // by another table's index, the stand-in keeps it as "<table>.<name>".
        public override void Process(CreateIndexExpression expression)
        {
            var index = expression.Index;
            if (Exists("select count(*) from sqlite_master where type = 'index' and name = '{0}' and tbl_name <> '{1}'", index.Name, index.TableName))
                index.Name = index.TableName + "." + index.Name;
            base.Process(expression);
        }

        public override void Process(DeleteIndexExpression expression)
        {
            var index = expression.Index;
            if (index.TableName != null && !base.IndexExists(index.SchemaName, index.TableName, index.Name))
                index.Name = index.TableName + "." + index.Name;
            base.Process(expression);
        }

        public override bool IndexExists(string schemaName, string tableName, string indexName)
        {
            return base.IndexExists(schemaName, tableName, indexName) || base.IndexExists(schemaName, tableName, tableName + "." + indexName);
        }

        /// <summary>Rows with the value types that SQL CE gives for the columns' declared types.</summary>
        public override DataSet Read(string template, params object[] args)
        {
            EnsureConnectionIsOpen();
            using var command = CreateCommand(string.Format(template, args));
            using var reader = ExecuteReader(command);
            var table = new DataTable();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // A name met again gets a number, as a DataAdapter gives it.
                var name = reader.GetName(i);
                for (var n = 1; table.Columns.Contains(name); n++)
                    name = reader.GetName(i) + n;
                table.Columns.Add(name, typeof(object));
            }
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

        private static SqliteDataReader ExecuteReader(IDbCommand command)
        {
            try
            {
                return (SqliteDataReader)command.ExecuteReader();
            }
            catch (SqliteException e)
            {
                throw new Exception(e.Message + Environment.NewLine + "While Processing:" + Environment.NewLine + "\"" + command.CommandText + "\"", e);
            }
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

    /// <summary>FluentMigrator's SQLite generator, under the SQL CE id; it skips what SQLite can't alter.</summary>
    public class SqlServerCeGenerator : SQLiteGenerator
    {
        public SqlServerCeGenerator()
            : this(new SqlCeQuoter())
        {
        }

        private SqlServerCeGenerator(SqlCeQuoter quoter)
            : base(quoter, new SQLiteTypeMap(), new OptionsWrapper<GeneratorOptions>(new GeneratorOptions { CompatibilityMode = CompatibilityMode.LOOSE }))
        {
            SqlCeQuoter = quoter;
        }

        internal SqlCeQuoter SqlCeQuoter { get; }

        public override string GeneratorId => "SqlServerCe";
    }

    /// <summary>The SQLite quoter, with SQL CE's [quoted] names (which SQLite never reads as strings) and NEWID() defaults.</summary>
    public class SqlCeQuoter : SQLiteQuoter
    {
        public override string OpenQuote => "[";

        public override string CloseQuote => "]";

        internal const string NewGuid = "(lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(6))))";

        public override string FormatSystemMethods(SystemMethods value)
        {
            return value == SystemMethods.NewGuid || value == SystemMethods.NewSequentialId ? NewGuid : base.FormatSystemMethods(value);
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
                .AddScoped<IMigrationProcessor>(sp => sp.GetRequiredService<SqlServerCeProcessor>())
                .AddScoped<SqlServerCeGenerator>()
                .AddScoped<IMigrationGenerator>(sp => sp.GetRequiredService<SqlServerCeGenerator>());
            return builder;
        }
    }
}
