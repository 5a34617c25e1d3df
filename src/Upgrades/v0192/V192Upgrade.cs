/*
 * Widens Comment.Description and JournalLine.Description to nullable 2000-character strings, and
 * changes IdentifierSequence.MaxValue and SequenceNumber.LastNumber to non-nullable 64-bit
 * integers. Before each column change, DropSqlServerDefaultConstraint removes any default
 * constraint on that column, because SQL Server rejects altering a column that a default depends
 * on. On SQL CE the helper does nothing.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0192
{

    [Migration(192)]
    public class V192Upgrade : VersionUpgrade
    {
        public const string DescriptionColumn = "Description";
        public const string MaxValueColumn = "MaxValue";
        public const string LastNumberColumn = "LastNumber";
        public const string CommentTable = "Comment";
        public const string JournalLineTable = "JournalLine";
        public const string IdentifierSequenceTable = "IdentifierSequence";
        public const string SequenceNumberTable = "SequenceNumber";

        protected override void AddNewSchema()
        {
            // Comment
            DropSqlServerDefaultConstraint(CommentTable, DescriptionColumn);
            this.Alter.Table(CommentTable)
                .AlterColumn(DescriptionColumn)
                .AsString(2000)
                .Nullable();

            // Journal Line
            DropSqlServerDefaultConstraint(JournalLineTable, DescriptionColumn);
            this.Alter.Table(JournalLineTable)
                .AlterColumn(DescriptionColumn)
                .AsString(2000)
                .Nullable();

            // Identifier Sequence
            DropSqlServerDefaultConstraint(IdentifierSequenceTable, MaxValueColumn);
            this.Alter.Table(IdentifierSequenceTable)
                .AlterColumn(MaxValueColumn)
                .AsInt64()
                .NotNullable();

            // Sequence Number
            DropSqlServerDefaultConstraint(SequenceNumberTable, LastNumberColumn);
            this.Alter.Table(SequenceNumberTable)
                .AlterColumn(LastNumberColumn)
                .AsInt64()
                .NotNullable();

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

        /// <summary>
        /// Looks up the default constraint's generated name in sys.default_constraints by table and
        /// column, then drops it through dynamic SQL. If the column has no default, the IF EXISTS
        /// guard makes the batch a no-op.
        /// </summary>
        private void DropSqlServerDefaultConstraint(string tableName, string columnName)
        {
            if (IsSqlCe)
            {
                return;
            }
            // Table and column names go into quoted string literals, so single quotes are doubled.
            // A null name stays null and interpolates as an empty literal.
            var tableLiteral = tableName?.Replace("'", "''");
            var columnLiteral = columnName?.Replace("'", "''");
            // For the bracketed identifier inside the EXEC string, ']' is doubled so that a
            // bracket in the name cannot close the identifier early.
            var tableIdentifier = tableName?.Replace("]", "]]").Replace("'", "''''");
            Execute.Sql($@"
                DECLARE @ObjectName NVARCHAR(100)
                IF EXISTS(SELECT 1 FROM sys.default_constraints
                          WHERE parent_object_id = OBJECT_ID('{tableLiteral}')
                          AND COL_NAME(parent_object_id, parent_column_id) = '{columnLiteral}')
                BEGIN
                    SELECT @ObjectName = name
                    FROM sys.default_constraints
                    WHERE parent_object_id = OBJECT_ID('{tableLiteral}')
                      AND COL_NAME(parent_object_id, parent_column_id) = '{columnLiteral}';

                    EXEC('ALTER TABLE [{tableIdentifier}] DROP CONSTRAINT ' + QUOTENAME(@ObjectName));
                END");
        }
    }
}
