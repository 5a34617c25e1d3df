/*
 * Adds an optional Street2 column to the Address table; the other three steps do nothing.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0152
{
    [Migration(152)]
    public class V152Upgrade : VersionUpgrade
    {
        public const string TableAddress = "Address";
        public const string ColumnStreet2 = "Street2";


        protected override void AddNewSchema()
        {
            // The column's length is Default_Memo_Size from the base class, and its default value
            // is an empty string.
            Alter.Table(TableAddress)
                .AddColumn(ColumnStreet2).AsString(Default_Memo_Size)
                .Nullable().WithDefaultValue("");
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
