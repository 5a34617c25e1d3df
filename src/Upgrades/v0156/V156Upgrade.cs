/*
 * Migration 156 is a version step with every phase override empty, and each override is marked
 * MethodImplOptions.NoOptimization, which tells the JIT not to optimize these method bodies.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0156
{
    using System.Runtime.CompilerServices;

    using FluentMigrator;

    [Migration(156)]
    public class V156Upgrade : VersionUpgrade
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
