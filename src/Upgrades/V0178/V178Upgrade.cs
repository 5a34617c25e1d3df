using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0178
{
    /// <summary>
    /// RC-37476: Adds the per-line unit count column on JournalLine.
    /// </summary>
    [Migration(178)]
    public class V178Upgrade : VersionUpgrade
    {
        public const string JournalLineTable = "JournalLine";
        public const string UnitCountColumn = "UnitCount";

        /// <summary>
        /// Add 'JournalLine.[UnitCount]' as a nullable DECIMAL(19, 6) field.
        /// </summary>
        protected override void AddNewSchema()
        {
            // DECIMAL(19, 6) keeps six decimal places and thirteen integer digits, so the largest
            // value is 9999999999999.999999. It is nullable, so existing lines stay null, which is
            // distinct from a count of zero.
            this.Alter
                .Table(JournalLineTable)
                .AddColumn(UnitCountColumn)
                .AsDecimal(19, 6)
                .Nullable();
        }

        /// <summary>
        /// No data transformation is required. The new column is nullable.
        /// </summary>
        protected override void AlterData()
        {
            // No data migration required.
        }

        /// <summary>
        /// Nothing to apply
        /// </summary>
        protected override void ApplyConstraints()
        {
            // No constraints to apply
        }

        /// <summary>
        /// No drops
        /// </summary>
        protected override void DropObsoleteSchema()
        {
            // No drops
        }
    }
}
