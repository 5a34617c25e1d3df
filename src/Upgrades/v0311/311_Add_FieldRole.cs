/*
 * Inserts one system role row named Field into the Role table, with SystemRoleEnum set to 10.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0311
{
    [Migration(311L)]
    public class V311Upgrade : VersionUpgrade
    {
        public const String RoleTable = "Role";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            // The row sets only Name, Description, IsSystem and SystemRoleEnum. SystemRoleEnum is
            // the column added by migration 308, so this insert relies on that lower version
            // running first.
            this.Insert
                .IntoTable(RoleTable)
                .Row(new
                    {
                        Name = "Field",
                        Description = "Limited access for Field functions",
                        IsSystem = true,
                        SystemRoleEnum = 10,
                    });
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
