/*
 * Runs FluentMigrator's runner against one company file to apply upgrades, read the applied
 * version and list the known versions. Each public call builds a new service provider from the
 * stored connection string and provider through RunnerContextBuilder, opens a scope, resolves one
 * runner service and disposes both when the call returns. No runner state carries over from one
 * call to the next.
 */
using System;
using System.Linq;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader
{
    /// <summary>
    /// Brings a company file up to a schema version through FluentMigrator's runner.
    /// </summary>
    public class Upgrader : IUpgrader
    {
        private readonly String _connectionString;
        private readonly DbProvider _dbProvider;

        public Upgrader(String connectionString, DbProvider dbProvider)
        {
            _connectionString = connectionString;
            _dbProvider = dbProvider;
        }

        /// <summary>Applies the pending upgrades up to and including version; 0 means the newest.</summary>
        public void Upgrade(long version = 0)
        {
            WithRunner<IMigrationRunner, bool>(runner =>
            {
                // Zero calls MigrateUp with no target, which applies every pending upgrade; any
                // other value makes the runner stop once that version is applied.
                if (version == 0)
                    runner.MigrateUp();
                else
                    runner.MigrateUp(version);
                return true;
            });
        }

        public long GetCurrentDbVersion()
        {
            // Latest() gives the highest version recorded in the DbVersionInfo table that
            // RunnerContextBuilder configures.
            return WithRunner<IVersionLoader, long>(loader => loader.VersionInfo.Latest());
        }

        public long[] GetAvailableUpgradeVersions()
        {
            // The keys are the numbers from the scanned Migration attributes; sorting them
            // ascending lets callers read First and Last as the oldest and newest.
            return WithRunner<IMigrationInformationLoader, long[]>(loader => loader.LoadMigrations().Keys.OrderBy(v => v).ToArray());
        }

        private TResult WithRunner<TService, TResult>(Func<TService, TResult> use)
        {
            // The provider and the scope are both disposed once use returns, so the resolved
            // service must not be kept beyond the delegate.
            using (var services = RunnerContextBuilder.Build(_connectionString, _dbProvider))
            using (var scope = services.CreateScope())
            {
                return use(scope.ServiceProvider.GetRequiredService<TService>());
            }
        }
    }
}
