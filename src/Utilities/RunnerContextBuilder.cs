/*
 * Maps the library's DbProvider to a FluentMigrator processor id and builds the service provider
 * that Upgrader creates and disposes on each call. All four SQL Server-family processors are
 * registered, and the processor option picks the one the runner uses.
 */
using System;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Processors;
using FluentMigrator.Runner.VersionTableInfo;
using Microsoft.Extensions.DependencyInjection;

namespace VALNEVIK.Huxley.DataUpgrader.Utilities
{
    /// <summary>
    /// Sets FluentMigrator's runner up for a company file: the processor of its
    /// database engine, its connection string, this library's upgrades and the
    /// version table DbVersionInfo.
    /// </summary>
    internal static class RunnerContextBuilder
    {
        /// <summary>
        /// SQL Azure maps to the 2016 processor and LocalDB to the 2012 one; any value outside the
        /// four cases throws.
        /// </summary>
        public static string GetProcessorType(DbProvider dbProvider)
        {
            switch (dbProvider)
            {
                case DbProvider.SqlCe:
                    return "SqlServerCe";
                case DbProvider.SqlAzure:
                    return "SqlServer2016";
                case DbProvider.SqlServer2008:
                    return "SqlServer2008";
                case DbProvider.SqlExpressLocalDb:
                    return "SqlServer2012";
                default:
                    throw new ArgumentOutOfRangeException(nameof(dbProvider), dbProvider, null);
            }
        }

        public static ServiceProvider Build(String connectionString, DbProvider dbProvider)
        {
            return new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => runner
                    .AddSqlServerCe()
                    .AddSqlServer2008()
                    .AddSqlServer2012()
                    .AddSqlServer2016()
                    .WithGlobalConnectionString(connectionString)
                    .WithVersionTable(new DbVersionTable())
                    .ScanIn(typeof(RunnerContextBuilder).Assembly).For.Migrations().For.EmbeddedResources())
                .Configure<SelectingProcessorAccessorOptions>(options => options.ProcessorId = GetProcessorType(dbProvider))
                .BuildServiceProvider(false);
        }

        /// <summary>
        /// Names the version table and its columns; OwnsSchema false leaves the schema to others,
        /// and the table is created without a primary key.
        /// </summary>
        private class DbVersionTable : IVersionTableMetaData
        {
            public Boolean OwnsSchema => false;
            public String SchemaName => String.Empty;
            public String TableName => "DbVersionInfo";
            public String ColumnName => "Version";
            public String DescriptionColumnName => "Description";
            public String UniqueIndexName => "UC_Version";
            public String AppliedOnColumnName => "AppliedOn";
            public Boolean CreateWithPrimaryKey => false;
        }
    }
}
