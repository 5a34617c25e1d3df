/*
 * Builds a throwaway SQLite company file by running a SQL script from the Data folder beside the
 * test assembly, then hands out Upgrader instances aimed at that file with the SqlCe provider.
 * Execute and Scalar each open a short-lived connection, so no connection is held between calls.
 * Dispose clears the connection pools before deleting the file.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using VALNEVIK.Huxley.DataUpgrader;

namespace Huxley.DataUpgrader.Tests
{
    /// <summary>A SQLite company file made from a script under Data/, upgraded through the SQL CE stand-in.</summary>
    public sealed class CompanyFile : IDisposable
    {
        public CompanyFile(string script)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each instance gets its own
            // file in the temp folder and tests that run in parallel never share one.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"company-{Guid.NewGuid():N}.db");
            // Opening the connection creates the empty file; the script can hold many statements,
            // and ExecuteNonQuery runs them all.
            Execute(Script(script));
        }

        /// <summary>A company file at version 69, with rows for the data steps.</summary>
        public static CompanyFile At69() => new CompanyFile("CompanyFile_v69.sql");

        public string Path { get; }

        /// <summary>
        /// Each read builds a new Upgrader, so a test's successive calls share only the file on
        /// disk.
        /// </summary>
        public IUpgrader Upgrader => new Upgrader($"Data Source={Path}", DbProvider.SqlCe);

        private static string Script(string name) => File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", name));

        public void Execute(string sql)
        {
            using var connection = new SqliteConnection($"Data Source={Path}");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        public object Scalar(string sql)
        {
            // With pooling off, the file handle closes as soon as this connection is disposed.
            using var connection = new SqliteConnection($"Data Source={Path};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            // Pooled connections left over from Execute would keep the file open, and File.Delete
            // then fails on Windows.
            SqliteConnection.ClearAllPools();
            File.Delete(Path);
        }
    }
}
