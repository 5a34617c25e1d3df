/*
 * Migration 88 adds a nullable EtpCode column to EtpDetails in the add-schema step, sized by
 * DefaultCharSize to one character, so existing rows get null.
 */
using System;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0088
{
    [Migration(88)]
    public class V88Upgrade : VersionUpgrade
    {
        private const int DefaultCharSize = 1;
        protected override void AddNewSchema()
        {
            Alter.Table("EtpDetails").AddColumn("EtpCode").AsString(DefaultCharSize).Nullable();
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
