/*
 * Migration 154 removes the Street2 column from the Address table; its other three phases do
 * nothing.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0154
{
    using FluentMigrator;

    [Migration(154)]
    public class V154Upgrade : VersionUpgrade
    {
        public const string TableAddress = "Address";

        public const string ColumnStreet2 = "Street2";

        protected override void AddNewSchema()
        {
            // Dropping the column discards any values it held, and nothing in this migration
            // copies them elsewhere first.
            this.Delete.Column(ColumnStreet2).FromTable(TableAddress);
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
