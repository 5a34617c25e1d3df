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
            using (var services = RunnerContextBuilder.Build(_connectionString, _dbProvider))
            using (var scope = services.CreateScope())
            {
                var runner = scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
                if (version == 0)
                    runner.MigrateUp();
                else
                    runner.MigrateUp(version);
            }
        }

        public long GetCurrentDbVersion()
        {
            using (var services = RunnerContextBuilder.Build(_connectionString, _dbProvider))
            using (var scope = services.CreateScope())
            {
                return scope.ServiceProvider.GetRequiredService<IVersionLoader>().VersionInfo.Latest();
            }
        }

        public long[] GetAvailableUpgradeVersions()
        {
            using (var services = RunnerContextBuilder.Build(_connectionString, _dbProvider))
            using (var scope = services.CreateScope())
            {
                return scope.ServiceProvider.GetRequiredService<IMigrationInformationLoader>().LoadMigrations().Keys.OrderBy(v => v).ToArray();
            }
        }
    }
}
