/*
 * Adds a nullable integer SystemRoleEnum column to Role and, for the row with RecordID 1 only,
 * copies that row's RecordID into it.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0308
{
    [Migration(308L)]
    public class V308Upgrade : VersionUpgrade
    {
        public const String
            RoleTable = "Role",
            SystemRoleEnumColumn = "SystemRoleEnum",
            RecordIDColumn = "RecordID";


        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            this.Alter.Table(RoleTable)
                .AddColumn(SystemRoleEnumColumn)
                .AsInt32()
                .Nullable();
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            // RawSql.Insert passes the column name as a raw SQL expression instead of a string
            // literal, so the value is read from the row itself: with RecordID 1 the new column
            // becomes 1. Every other row keeps NULL.
            this.Update.Table(RoleTable)
                .Set(new System.Collections.Generic.Dictionary<String, Object> { { SystemRoleEnumColumn, RawSql.Insert(RecordIDColumn) } })
                .Where(new { RecordID = 1 });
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
