/*
 * Adds a non-null integer DueType column, defaulting to 0, to InvoicePaymentSchedule in
 * AddNewSchema; the other three steps are empty.
 */
using System;
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0323
{
    [Migration(323)]
    public class V323Upgrade : VersionUpgrade
    {
        public const String
            InvoicePaymentScheduleTableName = "InvoicePaymentSchedule",
            DueTypeColumn = "DueType";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // Existing schedule rows take the default of 0, which a non-null column added to a
            // table that already has rows requires.
            this.Alter.Table(InvoicePaymentScheduleTableName)
                .AddColumn(DueTypeColumn)
                .AsInt32()
                .NotNullable()
                .WithDefaultValue(0);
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
