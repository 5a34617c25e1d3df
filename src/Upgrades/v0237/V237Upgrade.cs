/*
 * Migration 237 adds a nullable CCEmail column to Address, sized by Default_Memo_Size, with an
 * empty-string default for inserts that give no value. Its other steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0237
{
    [Migration(237)]
    public class V237Upgrade : VersionUpgrade
    {
        /// <summary>
        /// 1. Add CCEmail column to Address table, DefaultValue:""
        /// </summary>
        protected override void AddNewSchema()
        {
            Alter.Table("Address")
                .AddColumn("CCEmail")
                .AsString(Default_Memo_Size)
                .Nullable()
                .WithDefaultValue("");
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
