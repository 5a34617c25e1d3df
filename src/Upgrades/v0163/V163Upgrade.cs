/*
 * Migration 163 only records a version step: its four phase overrides are empty and carry
 * NoOptimization, which stops the JIT from optimizing those method bodies.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0163
{
    using System.Runtime.CompilerServices;

    using FluentMigrator;

    [Migration(163)]
    public class V163Upgrade : VersionUpgrade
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
