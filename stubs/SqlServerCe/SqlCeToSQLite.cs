// Part of the SQL CE stand-in (SqlServerCeProcessor.cs): maps to SQLite the SQL CE statements and
// features that SQLite lacks and the upgrades' SqlCe path sends. Everything else passes unchanged.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FluentMigrator.Runner.Processors.SqlServer
{
    public static class SqlCeToSQLite
    {
        /// <summary>A statement that does nothing, for what SQLite can't alter (default constraints, foreign keys).</summary>
        public const string NoOp = "SELECT 0 WHERE 0";

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static readonly Regex Top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))", Options);

        private static readonly Regex Reseed = new Regex(@"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ALTER\s+COLUMN\s+\[?\w+\]?\s+IDENTITY\s*\(\s*(\d+)\s*,\s*(\d+)\s*\)\s*;?\s*$", Options);

        /// <summary>A column's change of type and nullability: table, column, and its new type with any NULL or NOT NULL.</summary>
        public static readonly Regex AlterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ALTER\s+COLUMN\s+\[?(\w+)\]?\s+(?!SET\b|DROP\b|IDENTITY\b)(.*?)\s*;?\s*$", Options | RegexOptions.Singleline);

        /// <summary>A SUM of one column with its name in the result: the column, and the name.</summary>
        public static readonly Regex SumOfColumn = new Regex(@"\bSUM\s*\(\s*(?:\w+\.)?\[?(\w+)\]?\s*\)\s+AS\s+\[?(\w+)\]?", Options);

        /// <summary>A table that a query reads, after FROM or JOIN.</summary>
        public static readonly Regex TableOfQuery = new Regex(@"\b(?:FROM|JOIN)\s+\[?(\w+)\]?", Options);

        private static readonly Regex AlterColumnOrConstraint = new Regex(@"^\s*ALTER\s+TABLE\s+\S+\s+(?:ALTER\s+COLUMN|ADD\s+CONSTRAINT|DROP\s+CONSTRAINT)\b", Options);

        private static readonly Regex IdentityColumn = new Regex(@"\bint\s+IDENTITY\s*\([^)]*\)\s+NOT\s+NULL\s+PRIMARY\s+KEY", Options);

        private static readonly Regex RowVersion = new Regex(@"\browversion\s+NOT\s+NULL", Options);

        private static readonly Regex IdentityInsert = new Regex(@"^\s*SET\s+IDENTITY_INSERT\b", Options);

        private static readonly Regex RenameTable = new Regex(@"^\s*(?:EXEC\s+)?sp_rename\s+'([^']*)'\s*,\s*'([^']*)'\s*;?\s*$", Options);

        /// <summary>
        /// Only year, month and day parts are mapped. A DATEPART with another part, such as hour or
        /// minute, passes unchanged, and SQLite rejects it because it has no DATEPART; SQL CE takes
        /// those parts.
        /// </summary>
        private static readonly Regex DatePart = new Regex(@"\bDATEPART\s*\(\s*(yyyy|yy|year|mm|m|month|dd|d|day)\s*,", Options);

        private static readonly Regex DeleteWithoutFrom = new Regex(@"^(\s*)DELETE\s+(?!FROM\b)", Options);

        private static readonly Regex StringOperand = new Regex(@"^(?:'|SUBSTRING\s*\(|CAST\s*\((?:[^()]|\([^()]*\))*\bAS\s+N?(?:VAR)?CHAR\b)", Options);

        private static readonly Regex DropTableIndex = new Regex(@"^(\s*)DROP\s+INDEX\s+\[?\w+\]?\.(\[?\w+\]?)", Options);

        private static readonly Regex NextIdentity = new Regex(@"SELECT\s+AUTOINC_NEXT\s+FROM\s+INFORMATION_SCHEMA\.COLUMNS\s+WHERE\s+TABLE_NAME\s*=\s*'([^']*)'\s+AND\s+COLUMN_NAME\s*=\s*'[^']*'", Options);

        public static string Translate(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return sql;

            // An identity's reseed: SQLite keeps an AUTOINCREMENT column's last value in sqlite_sequence.
            var reseed = Reseed.Match(sql);
            if (reseed.Success)
            {
                return SetSequence(reseed.Groups[1].Value, long.Parse(reseed.Groups[2].Value) - long.Parse(reseed.Groups[3].Value));
            }

            if (AlterColumnOrConstraint.IsMatch(sql) || IdentityInsert.IsMatch(sql))
                return NoOp;

            var rename = RenameTable.Match(sql);
            if (rename.Success)
                return $"ALTER TABLE [{rename.Groups[1].Value}] RENAME TO [{rename.Groups[2].Value}]";

            // An identity key is SQLite's AUTOINCREMENT key; a rowversion column gets 0 where a row is written without one.
            sql = IdentityColumn.Replace(sql, "INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT");
            sql = RowVersion.Replace(sql, "rowversion NOT NULL DEFAULT 0");
            sql = DeleteWithoutFrom.Replace(sql, "$1DELETE FROM ");
            sql = DropTableIndex.Replace(sql, "$1DROP INDEX $2");

            sql = NextIdentity.Replace(sql, m => $"SELECT COALESCE((SELECT seq FROM sqlite_sequence WHERE name = '{m.Groups[1].Value}'), 0) + 1");
            sql = Regex.Replace(sql, "@@IDENTITY", "last_insert_rowid()", Options);

            // DATEPART(part, date) becomes the number that strftime gives for that part.
            for (var part = DatePart.Match(sql); part.Success; part = DatePart.Match(sql))
            {
                var rest = part.Index + part.Length;
                var end = EndOfSelect(sql, rest);
                var format = char.ToLowerInvariant(part.Groups[1].Value[0]) switch { 'y' => "%Y", 'm' => "%m", _ => "%d" };
                sql = sql.Substring(0, part.Index) + $"CAST(strftime('{format}'," + sql.Substring(rest, end - rest) + ") AS INTEGER" + sql.Substring(end);
            }

            // T-SQL joins strings with '+', SQLite with '||'.
            sql = ConcatenateStrings(sql);
            // SQLite's LENGTH counts trailing blanks, but SQL CE's LEN leaves them out, so 'ab '
            // gives 3 here and 2 on SQL CE.
            sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", Options);
            sql = Regex.Replace(sql, @"\bSUBSTRING\s*\(", "SUBSTR(", Options);

            // SELECT TOP n ... becomes SELECT ... LIMIT n, at the end of that SELECT.
            for (var top = Top.Match(sql); top.Success; top = Top.Match(sql))
            {
                var rest = top.Index + top.Length;
                var end = EndOfSelect(sql, rest);
                var count = top.Groups[2].Success ? top.Groups[2].Value : top.Groups[3].Value;
                sql = sql.Substring(0, top.Index) + "SELECT" + top.Groups[1].Value + sql.Substring(rest, end - rest).TrimEnd() + " LIMIT " + count + sql.Substring(end);
            }

            return sql;
        }

        /// <summary>SQLite's statements that make last the value that the table's AUTOINCREMENT key has given.</summary>
        public static string SetSequence(string table, object last)
        {
            return $"DELETE FROM sqlite_sequence WHERE name = '{table}'; INSERT INTO sqlite_sequence (name, seq) VALUES ('{table}', {last})";
        }

        /// <summary>The items of a comma-separated list, split at the commas outside parentheses, strings and [names].</summary>
        public static List<string> SplitList(string list)
        {
            var items = new List<string>();
            var depth = 0;
            var start = 0;
            char? quote = null;
            for (var i = 0; i < list.Length; i++)
            {
                var c = list[i];
                if (quote != null)
                    quote = c == quote ? null : quote;
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '[')
                    quote = ']';
                else if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (c == ',' && depth == 0)
                {
                    items.Add(list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            items.Add(list.Substring(start).Trim());
            return items;
        }

        /// <summary>Each '+' outside a string whose operand on either side is a string (a literal, SUBSTRING, or CAST to a character type) becomes '||'.</summary>
        private static string ConcatenateStrings(string sql)
        {
            var inString = false;
            for (var i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '\'')
                    inString = !inString;
                if (inString || sql[i] != '+')
                    continue;
                if (StringOperand.IsMatch(sql.Substring(i + 1).TrimStart()) || StringOperand.IsMatch(LeftOperand(sql, i)))
                    sql = sql.Substring(0, i) + "||" + sql.Substring(i + 1);
            }
            return sql;
        }

        /// <summary>The operand that ends just before the '+' at index: a literal, or a call with its parentheses.</summary>
        private static string LeftOperand(string sql, int index)
        {
            var end = sql.Substring(0, index).TrimEnd().Length - 1;
            if (end < 0)
                return "";
            if (sql[end] == '\'')
                return "'";
            if (sql[end] != ')')
                return "";
            var depth = 0;
            var start = end;
            for (; start >= 0; start--)
            {
                if (sql[start] == ')')
                    depth++;
                else if (sql[start] == '(' && --depth == 0)
                    break;
            }
            var name = Regex.Match(sql.Substring(0, Math.Max(start, 0)), @"\w+\s*$");
            return name.Value + sql.Substring(Math.Max(start, 0), end - Math.Max(start, 0) + 1);
        }

        /// <summary>Where the expression that starts at start ends: at its enclosing ')', a ';', or the end.</summary>
        private static int EndOfSelect(string sql, int start)
        {
            var depth = 0;
            var inString = false;
            for (var i = start; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'')
                    inString = !inString;
                else if (inString)
                    continue;
                else if (c == '(')
                    depth++;
                else if (c == ')' && depth-- == 0)
                    return i;
                else if (c == ';' && depth == 0)
                    return i;
            }
            return sql.Length;
        }
    }
}
