/*
 * Adds a non-null boolean UseOnlineBackupRestore column, defaulting to true, to CompanyPreferences
 * in AddNewSchema; the other three steps are empty.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0297
{
    [Migration(297)]
    public class V297Upgrade : VersionUpgrade
    {
        public const string
            CompanyPreferencesTableName = "CompanyPreferences",
            UseOnlineBackupRestoreColumnName = "UseOnlineBackupRestore";

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
            // The default of true is the value that rows already in CompanyPreferences receive,
            // since a non-null column cannot be added to them without one.
            this.Alter.Table(CompanyPreferencesTableName)
                .AddColumn(UseOnlineBackupRestoreColumnName)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(true);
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
