/*
 * Adds system and visibility flags to Currency and indexes each flag separately.
 */
using FluentMigrator;
using System;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0111
{
    [Migration(111)]
    public class V111Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            // The defaults make every existing currency non-system and visible, which also
            // satisfies the NOT NULL rule on rows already present.
            Alter.Table("Currency")
                .AddColumn("IsSystem").AsBoolean().NotNullable().WithDefaultValue(false)
                .AddColumn("IsVisible").AsBoolean().NotNullable().WithDefaultValue(true);

            // The names resolve to IX_Currency_IsSystem and IX_Currency_IsVisible.
            Create.Index(string.Format("IX_{0}_{1}", "Currency", "IsSystem")).OnTable("Currency").OnColumn("IsSystem").Ascending();
            Create.Index(string.Format("IX_{0}_{1}", "Currency", "IsVisible")).OnTable("Currency").OnColumn("IsVisible").Ascending();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
