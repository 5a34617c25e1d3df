using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0085
{
    [Migration(85)]
	public class V85Upgrade : VersionUpgrade
	{
		private const string BankFeedRuleAllocationTableName = "BankFeedRuleAllocation";

        protected override void AddNewSchema()
        {
            // Allow TaxCodeId to be nullable (UseDefaultTaxCode was already added to BankFeedRuleAllocation columns)
			// FluentMigrator doesn't support making existing columns nullable, so hit the database directly to change it
            Execute.Sql($"ALTER TABLE [{BankFeedRuleAllocationTableName}] ALTER COLUMN [TaxCodeId] INT NULL");
        }

        /// <summary>
        /// This relies on AddNewSchema having already made TaxCodeId nullable.
        /// </summary>
        protected override void AlterData()
        {
            // Clear a TaxCode id if the allocation rule is set to UseDefaultTaxCode
			// (Application code would only have set a fresh value if UseDefaultTaxCode was set to false)
			Execute.Sql($"UPDATE [{BankFeedRuleAllocationTableName}] SET [TaxCodeId] = NULL WHERE [UseDefaultTaxCode] = 1");
        }

        protected override void ApplyConstraints()
        {
        }

        /// <summary>
        /// This must follow AlterData, which still reads UseDefaultTaxCode; its values are lost
        /// once the column is dropped.
        /// </summary>
        protected override void DropObsoleteSchema()
        {
			// When the UseDefaultTaxCode was added, it defaulted to true, but those records that had to have a TaxCode
			// saved would have defaulted false to remain unchanged
			// FluentMigrator doesn't allow altering a column to remove the default value, so in this case we will just remove the column since the app code doesn't use it any longer
			Delete.Column("UseDefaultTaxCode").FromTable(BankFeedRuleAllocationTableName);
        }
	}
}
