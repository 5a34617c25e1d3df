/*
 * Migration 162 makes no schema or data change, since every phase override is empty; each is
 * marked NoOptimization, so the JIT does not optimize these bodies.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0162
{
    using System.Runtime.CompilerServices;

    using FluentMigrator;

    [Migration(162)]
    public class V162Upgrade : VersionUpgrade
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
