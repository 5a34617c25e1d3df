// Stand-in for the vendor's FluentMigrator fork: the query members its processors add on top of
// upstream FluentMigrator 8's IMigrationProcessor, written on its Execute and Read.
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FluentMigrator.Expressions;

namespace FluentMigrator
{
    /// <summary>
    /// Query helpers that pass each statement to the processor's Execute or Read with the template
    /// "{0}", so string.Format leaves the SQL text as it is, and every reader uses the first table
    /// of the returned DataSet. ExecuteQuery and Process copy all rows into lists before returning.
    /// ConvertTo turns DBNull into null, or into the default of a non-nullable value type, and
    /// converts other values with the invariant culture. Process brackets names and doubles any ']'
    /// in them, while Literal writes booleans as 1 or 0, prints numbers in the invariant culture
    /// and quotes everything else with its single quotes doubled.
    /// </summary>
    public static class ForkProcessorExtensions
    {
        public static void ExecuteNonQuery(this IMigrationProcessor processor, string sql)
        {
            processor.Execute(sql);
        }

        /// <summary>Rows of the query: the first column for simple types, else objects filled by column name.</summary>
        public static IEnumerable<T> ExecuteQuery<T>(this IMigrationProcessor processor, string sql)
        {
            var table = processor.Read("{0}", sql).Tables[0];
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid))
                return table.Rows.Cast<DataRow>().Select(row => (T)ConvertTo(row[0], typeof(T))).ToList();

            var result = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var item = Activator.CreateInstance<T>();
                foreach (DataColumn column in table.Columns)
                {
                    var property = typeof(T).GetProperty(column.ColumnName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
                    if (property != null && property.CanWrite)
                        property.SetValue(item, ConvertTo(row[column], property.PropertyType));
                }
                result.Add(item);
            }
            return result;
        }

        /// <summary>The next value that the table's identity column will take, or null where it has none.</summary>
        public static long? GetNextIdentityId(this IMigrationProcessor processor, string schemaName, string tableName, string columnName)
        {
            var sql = processor.DatabaseType.Equals("SqlServerCe", StringComparison.OrdinalIgnoreCase)
                ? $"SELECT AUTOINC_NEXT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = {Literal(tableName)} AND COLUMN_NAME = {Literal(columnName)}"
                : $"SELECT IDENT_CURRENT({Literal(QualifiedName(schemaName, tableName))}) + IDENT_INCR({Literal(QualifiedName(schemaName, tableName))})";
            var rows = processor.Read("{0}", sql).Tables[0].Rows;
            return rows.Count == 0 || rows[0][0] == DBNull.Value ? null : Convert.ToInt64(rows[0][0]);
        }

        /// <summary>Runs the SELECT that the expression describes; each row's members are its column names.</summary>
        public static IEnumerable<dynamic> Process(this IMigrationProcessor processor, SelectDataExpression expression)
        {
            var columns = expression.Columns.Count == 0 ? "*" : string.Join(", ", expression.Columns.Select(Quote));
            var sql = $"SELECT {columns} FROM {Quote(expression.TableName)}";
            if (expression.Where.Count > 0)
                sql += " WHERE " + string.Join(" AND ", expression.Where.Select(w => w.Value == null ? $"{Quote(w.Key)} IS NULL" : $"{Quote(w.Key)} = {Literal(w.Value)}"));

            var table = processor.Read("{0}", sql).Tables[0];
            return table.Rows.Cast<DataRow>().Select(row => new Row(table.Columns.Cast<DataColumn>()
                .ToDictionary(c => c.ColumnName, c => row[c] == DBNull.Value ? null : row[c], StringComparer.OrdinalIgnoreCase))).ToList();
        }

        private static string QualifiedName(string schemaName, string tableName)
        {
            return string.IsNullOrEmpty(schemaName) ? tableName : schemaName + "." + tableName;
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string Literal(object value)
        {
            return value switch
            {
                bool b => b ? "1" : "0",
                string s => "'" + s.Replace("'", "''") + "'",
                IFormattable f when value.GetType().IsPrimitive || value is decimal => f.ToString(null, CultureInfo.InvariantCulture),
                _ => "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'",
            };
        }

        private static object ConvertTo(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || value == DBNull.Value)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            type = underlying ?? type;
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private sealed class Row : DynamicObject
        {
            private readonly IDictionary<string, object> _values;

            public Row(IDictionary<string, object> values)
            {
                _values = values;
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                return _values.TryGetValue(binder.Name, out result);
            }

            public override IEnumerable<string> GetDynamicMemberNames()
            {
                return _values.Keys;
            }
        }
    }
}
