// Stand-in for the vendor's FluentMigrator fork: its index options and its one-argument
// Execute.WithConnection, on top of upstream FluentMigrator 8. IfExists, IfNotExists and
// SqlAzureOnly mark the expression; the fork's Migration base (ForkMigration.cs) turns a marked
// expression into a step that asks the database when the upgrade runs.
using System;
using System.Data;
using FluentMigrator.Builders.Create.Index;
using FluentMigrator.Builders.Delete.Index;
using FluentMigrator.Builders.Execute;
using FluentMigrator.Expressions;
using FluentMigrator.Infrastructure;
using FluentMigrator.SqlServer;
using VALNEVIK.Huxley.DataUpgrader.Upgrades;

namespace FluentMigrator
{
    public static class ForkIndexExtensions
    {
        private const string IfExistsFeature = "Fork.IfExists";
        private const string IfNotExistsFeature = "Fork.IfNotExists";
        private const string SqlAzureOnlyFeature = "Fork.SqlAzureOnly";

        /// <summary>Drops the index only where it exists.</summary>
        public static IDeleteIndexForTableSyntax IfExists(this IDeleteIndexForTableSyntax syntax)
        {
            ((ISupportAdditionalFeatures)syntax).AdditionalFeatures[IfExistsFeature] = true;
            return syntax;
        }

        /// <summary>Creates the index only where it doesn't exist.</summary>
        public static ICreateIndexOptionsSyntax IfNotExists(this ICreateIndexOptionsSyntax syntax)
        {
            ((ISupportAdditionalFeatures)syntax).AdditionalFeatures[IfNotExistsFeature] = true;
            return syntax;
        }

        /// <summary>Creates the index only on SQL Azure.</summary>
        public static ICreateIndexOptionsSyntax SqlAzureOnly(this ICreateIndexOptionsSyntax syntax)
        {
            ((ISupportAdditionalFeatures)syntax).AdditionalFeatures[SqlAzureOnlyFeature] = true;
            return syntax;
        }

        /// <summary>A SQL Server included column, chainable with more key columns and options.</summary>
        public static ICreateIndexMoreColumnOptionsSyntax Include(this ICreateIndexMoreColumnOptionsSyntax syntax, string columnName)
        {
            SqlServerExtensions.Include((ICreateIndexOnColumnSyntax)syntax, columnName);
            return syntax;
        }

        public static ICreateIndexOnColumnSyntax NonClustered(this ICreateIndexOnColumnSyntax syntax)
        {
            return syntax.WithOptions().NonClustered();
        }

        /// <summary>A data step that gets the connection; its commands run in the upgrade's transaction.</summary>
        public static void WithConnection(this IExecuteExpressionRoot execute, Action<IDbConnection> step)
        {
            execute.WithConnection((connection, transaction) => step(DbCommandProxy.Wrap(connection, transaction, null)));
        }

        internal static IMigrationExpression WithRunTimeConditions(IMigrationExpression expression)
        {
            if (expression is DeleteIndexExpression delete && delete.AdditionalFeatures.ContainsKey(IfExistsFeature))
            {
                return new ProcessorStepExpression(processor =>
                {
                    if (processor.IndexExists(delete.Index.SchemaName, delete.Index.TableName, delete.Index.Name))
                        delete.ExecuteWith(processor);
                });
            }

            if (expression is CreateIndexExpression create
                && (create.Index.AdditionalFeatures.ContainsKey(IfNotExistsFeature) || create.Index.AdditionalFeatures.ContainsKey(SqlAzureOnlyFeature)))
            {
                return new ProcessorStepExpression(processor =>
                {
                    if (create.Index.AdditionalFeatures.ContainsKey(SqlAzureOnlyFeature) && !IsSqlAzure(processor))
                        return;
                    if (create.Index.AdditionalFeatures.ContainsKey(IfNotExistsFeature)
                        && processor.IndexExists(create.Index.SchemaName, create.Index.TableName, create.Index.Name))
                        return;
                    create.ExecuteWith(processor);
                });
            }

            return expression;
        }

        private static bool IsSqlAzure(IMigrationProcessor processor)
        {
            // SQL Azure is the SQL Server engine edition 5.
            return processor.DatabaseType.StartsWith("SqlServer", StringComparison.OrdinalIgnoreCase)
                && !processor.DatabaseType.Equals("SqlServerCe", StringComparison.OrdinalIgnoreCase)
                && Convert.ToInt32(processor.Read("SELECT CAST(SERVERPROPERTY('EngineEdition') AS int)").Tables[0].Rows[0][0]) == 5;
        }
    }
}
