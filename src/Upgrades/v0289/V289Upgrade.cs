/*
 * Migration 289 adds three columns to FormPaymentSettings, all in AddNewSchema. EnablePayId is a
 * non-null boolean defaulting to false. PayIdValue is a nullable string sized by
 * Default_String_Size. PayIdTypeEnum is a non-null integer defaulting to 0. The remaining
 * overrides are empty.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0289
{
    [Migration(289)]
    public class V289Upgrade : VersionUpgrade
    {
        public const string FormPaymentSettingsTable = "FormPaymentSettings";
        public const string EnablePayIdColumn = "EnablePayId";
        public const string PayIdValueColumn = "PayIdValue";
        public const string PayIdTypeEnumColumn = "PayIdTypeEnum";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // The non-null columns carry defaults so that rows already in the table get a value
            // when each column is added.
            Alter.Table(FormPaymentSettingsTable)
                .AddColumn(EnablePayIdColumn).AsBoolean().NotNullable().WithDefaultValue(false);

            Alter.Table(FormPaymentSettingsTable)
                .AddColumn(PayIdValueColumn).AsString(Default_String_Size).Nullable();

            Alter.Table(FormPaymentSettingsTable)
                .AddColumn(PayIdTypeEnumColumn).AsInt32().NotNullable().WithDefaultValue(0);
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
