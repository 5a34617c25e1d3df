/*
 * Registers migration 177 with FluentMigrator as an upgrade step in which every phase override is
 * empty. Applying it alters no schema or data, while 177 still takes its place in the version
 * order.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0177
{
    [Migration(177)]
    public class V177Upgrade : VersionUpgrade
    {
        /// <summary>
        /// NoOptimization only keeps the JIT from optimizing this method and does not change its
        /// empty behaviour.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
