// Stand-in for the vendor's FluentMigrator fork: its InsertDataExpressionBuilder, which a data
// step builds on its own and hands to processor.Process. It stands in the upgrades' namespace so
// that it is found before upstream's class of that name, which has another shape.
using FluentMigrator.Expressions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades
{
    public class InsertDataExpressionBuilder
    {
        public InsertDataExpression Expression { get; } = new InsertDataExpression();

        public InsertDataExpressionBuilder IntoTable(string tableName)
        {
            Expression.TableName = tableName;
            return this;
        }

        public InsertDataExpressionBuilder Row(object dataAsAnonymousType)
        {
            new FluentMigrator.Builders.Insert.InsertDataExpressionBuilder(Expression).Row(dataAsAnonymousType);
            return this;
        }
    }
}
