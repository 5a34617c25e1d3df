// Stand-in for the vendor's FluentMigrator fork: its SELECT builder and expression, which a data
// step hands to processor.Process (ForkProcessorExtensions.cs) to read rows.
using System.Collections.Generic;
using System.Linq;
using FluentMigrator.Expressions;

namespace FluentMigrator.Expressions
{
    public class SelectDataExpression
    {
        public string TableName { get; set; }

        /// <summary>The columns to read; none means all.</summary>
        public IList<string> Columns { get; } = new List<string>();

        /// <summary>Column name and value pairs that a row must match.</summary>
        public IList<KeyValuePair<string, object>> Where { get; } = new List<KeyValuePair<string, object>>();
    }
}

namespace FluentMigrator.Builders.Select
{
    public class SelectDataExpressionBuilder
    {
        private readonly SelectDataExpression _expression = new SelectDataExpression();

        public SelectDataExpressionBuilder All => this;

        public SelectDataExpressionBuilder Column(string columnName)
        {
            _expression.Columns.Add(columnName);
            return this;
        }

        public SelectDataExpressionBuilder From(string tableName)
        {
            _expression.TableName = tableName;
            return this;
        }

        public SelectDataExpression Where(object values)
        {
            foreach (var property in values.GetType().GetProperties())
                _expression.Where.Add(new KeyValuePair<string, object>(property.Name, property.GetValue(values)));
            return _expression;
        }

        public SelectDataExpression ToExpression()
        {
            return _expression;
        }
    }
}
