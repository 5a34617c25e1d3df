// Stand-in for the SQL Server CE processor: SQL CE is Windows-only and FluentMigrator 8 has no
// processor for it. Registered under the id "SqlServerCe" (its DatabaseType), it hands the work to
// a SQLite file ("Data Source=<file>") through FluentMigrator's SQLite generator and processor and
// Microsoft.Data.Sqlite, and maps to SQLite only the SQL CE statements and features that SQLite
// lacks and the upgrades' SqlCe path sends (SqlCeToSQLite.cs). A column's change of type and
// nullability makes its table anew, as SQLite does; foreign keys and default constraints, which
// SQLite can't alter, it skips, as FluentMigrator's SQLite generator does.
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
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
            _generator = generator;
            _quoter = generator.SqlCeQuoter;
        }

        private readonly SqlServerCeGenerator _generator;

        private readonly SqlCeQuoter _quoter;

        public override string DatabaseType => "SqlServerCe";

        protected override IDbCommand CreateCommand(string commandText, IDbConnection connection, IDbTransaction transaction)
        {
            return base.CreateCommand(SqlCeToSQLite.Translate(commandText), connection, transaction);
        }

        // SQL CE changes a column's type and nullability with ALTER COLUMN; SQLite can't, so the table is made anew.
        protected override void Process(string sql)
        {
            var alter = SqlCeToSQLite.AlterColumn.Match(sql);
            if (alter.Success)
                AlterColumn(alter.Groups[1].Value, alter.Groups[2].Value, $"[{alter.Groups[2].Value}] {alter.Groups[3].Value}");
            else
                base.Process(sql);
        }

        public override void Process(AlterColumnExpression expression)
        {
            AlterColumn(expression.TableName, expression.Column.Name, _generator.DefineColumn(expression.Column));
        }

        /// <summary>
        /// SQLite's own way to change a column: a new table with the column as defined (keeping its
        /// default where the definition gives none), the rows copied, the old table dropped, the new one
        /// renamed, its indexes and triggers made again and its identity sequence kept, in the upgrade's transaction.
        /// </summary>
        private void AlterColumn(string table, string column, string definition)
        {
            EnsureConnectionIsOpen();
            var create = (string)ExecuteAsIs($"SELECT sql FROM sqlite_master WHERE type = 'table' AND name = '{table}'", c => c.ExecuteScalar())
                ?? throw new InvalidOperationException($"The table {table} does not exist.");
            var open = create.IndexOf('(');
            var entries = SqlCeToSQLite.SplitList(create.Substring(open + 1, create.LastIndexOf(')') - open - 1));
            var index = entries.FindIndex(e => Regex.IsMatch(e, $@"^\s*[\[""`]?{Regex.Escape(column)}[\]""`]?\s", RegexOptions.IgnoreCase));
            if (index < 0)
                throw new InvalidOperationException($"The column {column} of table {table} does not exist.");
            var oldDefault = Regex.Match(entries[index], @"\sDEFAULT\s.*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            entries[index] = Regex.IsMatch(definition, @"\sDEFAULT\s", RegexOptions.IgnoreCase) ? definition : definition + oldDefault.Value;

            var rebuilt = $"{table}.rebuilt";
            var objects = Read("SELECT sql FROM sqlite_master WHERE type IN ('index', 'trigger') AND tbl_name = '{0}' AND sql IS NOT NULL", table).Tables[0].Rows.Cast<DataRow>().Select(row => row[0]);
            var sequence = ExecuteAsIs($"SELECT seq FROM sqlite_sequence WHERE name = '{table}'", c => c.ExecuteScalar());
            ExecuteAsIs($"CREATE TABLE [{rebuilt}] ({string.Join(", ", entries)}); INSERT INTO [{rebuilt}] SELECT * FROM [{table}]; " +
                $"DROP TABLE [{table}]; ALTER TABLE [{rebuilt}] RENAME TO [{table}]; " + string.Concat(objects.Select(o => o + "; ")) +
                (sequence == null ? "" : SqlCeToSQLite.SetSequence(table, sequence)),
                c => c.ExecuteNonQuery());
        }

        /// <summary>Runs SQLite's own SQL, as it is, in the upgrade's transaction.</summary>
        private T ExecuteAsIs<T>(string sql, Func<IDbCommand, T> execute)
        {
            using var command = base.CreateCommand(sql, Connection, Transaction);
            return execute(command);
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
            // The added column keeps no default and allows null, so rows inserted later without it
            // get null. On SQL CE the column keeps its function default and its NOT NULL.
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
            var sql = string.Format(template, args);
            using var command = CreateCommand(sql);
            using var reader = ExecuteReader(command);
            var table = new DataTable();
            var declared = new string[reader.FieldCount];
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // A name met again gets a number, as a DataAdapter gives it.
                var name = reader.GetName(i);
                for (var n = 1; table.Columns.Contains(name); n++)
                    name = reader.GetName(i) + n;
                table.Columns.Add(name, typeof(object));
                declared[i] = (DeclaredTypeOfSum(sql, name) ?? reader.GetDataTypeName(i)).ToUpperInvariant();
            }
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (var i = 0; i < reader.FieldCount; i++)
                    values[i] = reader.IsDBNull(i) ? DBNull.Value : ReadValue(reader, i, declared[i]);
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

        /// <summary>
        /// SQL CE gives a SUM(column) the type of the column it adds up, where SQLite's reader knows no
        /// declared type for it: the declared type of that column in a table the query names, else null.
        /// </summary>
        private string DeclaredTypeOfSum(string sql, string name)
        {
            var sum = SqlCeToSQLite.SumOfColumn.Matches(sql).FirstOrDefault(m => m.Groups[2].Value.Equals(name, StringComparison.OrdinalIgnoreCase));
            return sum == null ? null : SqlCeToSQLite.TableOfQuery.Matches(sql)
                .Select(table => (string)ExecuteAsIs($"SELECT type FROM pragma_table_info('{table.Groups[1].Value}') WHERE name = '{sum.Groups[1].Value}' COLLATE NOCASE", c => c.ExecuteScalar()))
                .FirstOrDefault(type => type != null);
        }

        private static object ReadValue(SqliteDataReader reader, int ordinal, string declared)
        {
            if (declared.StartsWith("DATETIME"))
                return reader.GetDateTime(ordinal);
            if (declared.StartsWith("UNIQUEIDENTIFIER"))
                return reader.GetGuid(ordinal);
            if (declared.StartsWith("BIT") || declared.StartsWith("BOOL"))
                return reader.GetBoolean(ordinal);
            if (declared.StartsWith("NUMERIC") || declared.StartsWith("DECIMAL") || declared.StartsWith("MONEY"))
                return reader.GetDecimal(ordinal);
            var value = reader.GetValue(ordinal);
            // Any whole number that fits in an int reads as int, even from a BIGINT column,
            // whereas SQL CE gives a bigint column's value as long.
            return value is long number && number >= int.MinValue && number <= int.MaxValue ? (int)number : value;
        }
    }

    /// <summary>FluentMigrator's SQLite generator, under the SQL CE id; it skips foreign keys and default constraints, which SQLite can't alter.</summary>
    public class SqlServerCeGenerator : SQLiteGenerator
    {
        public SqlServerCeGenerator()
            : this(new SqlCeQuoter())
        {
        }

        private SqlServerCeGenerator(SqlCeQuoter quoter)
            : base(quoter, new SqlCeTypeMap(), new OptionsWrapper<GeneratorOptions>(new GeneratorOptions { CompatibilityMode = CompatibilityMode.LOOSE }))
        {
            SqlCeQuoter = quoter;
        }

        internal SqlCeQuoter SqlCeQuoter { get; }

        public override string GeneratorId => "SqlServerCe";

        /// <summary>The column as a CREATE TABLE statement defines it.</summary>
        internal string DefineColumn(ColumnDefinition column) => Column.Generate(column);

        /// <summary>SQLite's type map, but a boolean is declared BIT, as SQL CE's column is, so that it reads back as bool.</summary>
        private sealed class SqlCeTypeMap : ISQLiteTypeMap
        {
            private readonly SQLiteTypeMap _sqlite = new SQLiteTypeMap();

            public string GetTypeMap(DbType type, int? size, int? precision)
            {
                return type == DbType.Boolean ? "BIT" : _sqlite.GetTypeMap(type, size, precision);
            }
        }
    }

    /// <summary>The SQLite quoter, with SQL CE's [quoted] names (which SQLite never reads as strings) and NEWID() defaults.</summary>
    public class SqlCeQuoter : SQLiteQuoter
    {
        public override string OpenQuote => "[";

        public override string CloseQuote => "]";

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
                .AddScoped<IMigrationProcessor>(sp => sp.GetRequiredService<SqlServerCeProcessor>())
                .AddScoped<SqlServerCeGenerator>()
                .AddScoped<IMigrationGenerator>(sp => sp.GetRequiredService<SqlServerCeGenerator>());
            return builder;
        }
    }
}
