/*
 * Migration 161 advances the version without changing anything: all four phase overrides are
 * empty, each marked NoOptimization so the JIT leaves the method bodies unoptimized.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0161
{
    using System.Runtime.CompilerServices;

    using FluentMigrator;

    [Migration(161)]
    public class V161Upgrade : VersionUpgrade
    {
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
