using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0175
{
    /// <summary>
    /// RC-34596: Auto Add During Import — adds the new CompanyPreferences field
    /// AutoApproveBankFeedMatches (boolean, default false).
    /// </summary>
    [Migration(175)]
    public class V175Upgrade : VersionUpgrade
    {
        public const string AutoApproveBankFeedMatchesColumn = "AutoApproveBankFeedMatches";
        public const string CompanyPreferencesTable = "CompanyPreferences";

        /// <summary>
        /// Add 'CompanyPreferences.[AutoApproveBankFeedMatches]' field as a boolean field, default value false
        /// </summary>
        protected override void AddNewSchema()
        {
            // Rows inserted without this field get false, so bank feed matches are not
            // auto-approved unless the preference is turned on.
            this.Alter
                .Table(CompanyPreferencesTable)
                .AddColumn(AutoApproveBankFeedMatchesColumn)
                .AsBoolean()
                .WithDefaultValue(false);
        }

        /// <summary>
        /// Nothing is backfilled here. The column default is the only source of values.
        /// </summary>
        protected override void AlterData()
        {
            // No data migration required.
        }

        protected override void ApplyConstraints()
        {
            // No constraints to apply.
        }

        protected override void DropObsoleteSchema()
        {
            // No drops.
        }
    }
}
