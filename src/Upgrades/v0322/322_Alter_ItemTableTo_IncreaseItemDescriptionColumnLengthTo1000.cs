/*
 * Changes Item.ItemDescription to a non-null string of length 1000 in AddNewSchema, leaving the
 * other steps empty.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0322
{
    [Migration(322)]
    public class V322Upgrade : VersionUpgrade
    {
        public const String
            ItemTableName = "Item",
            ItemDescriptionColumn = "ItemDescription";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // NotNullable is stated again because AlterColumn redefines the whole column. The
            // change fails if any existing row holds NULL in ItemDescription.
            this.Alter.Table(ItemTableName)                
                .AlterColumn(ItemDescriptionColumn)
                .AsString(1000)
                .NotNullable();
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
