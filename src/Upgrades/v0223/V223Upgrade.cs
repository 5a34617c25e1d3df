/*
 * Migration 223 makes no schema or data changes, because all four steps are empty.
 */
using FluentMigrator;
using System.Runtime.CompilerServices;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0223
{
    /// <summary>
    /// FluentMigrator still records version 223 as applied when it runs, so the version sequence
    /// continues past it.
    /// </summary>
    [Migration(223)]
    public class V223Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Add new schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
        }

        /// <summary>
        /// Like the other steps, this one is empty, so running the migration leaves every table as
        /// it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        /// <summary>
        /// Apply constraints
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        /// <summary>
        /// Drop Obsolete Schema
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
