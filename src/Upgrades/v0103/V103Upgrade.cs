/*
 * Declares migration 103, which adds a nullable ProductVersion column to DbVersionInfo. In the
 * data step it switches on UseInternetHelp for every UserPreferences row.
 */
using System;
using FluentMigrator;
using JetBrains.Annotations;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0103
{
    [Migration(0103)]
    [UsedImplicitly]
    public class V103Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            ModifyDbVersionInfoTable();
        }

        protected override void AlterData()
        {
            // Passes the method to Task.Add instead of calling it directly. The method takes a
            // migration processor and executes its SQL through it.
            Task.Add(UpdateUserPreferencesToUseInternetHelp);
        }

        private void UpdateUserPreferencesToUseInternetHelp(FluentMigrator.IMigrationProcessor processor)
        {
            processor.Execute("UPDATE [UserPreferences] SET [UseInternetHelp] = 1");
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {

        }

        private void ModifyDbVersionInfoTable()
        {
            Alter.Table("DbVersionInfo").AddColumn("ProductVersion").AsString(Default_String_Size).Nullable();
        }
    }
}
