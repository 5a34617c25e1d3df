/*
 * Alters the CompanyPreferences table in AddNewSchema by adding one boolean column; the other
 * three steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0315
{
    /// <summary>
    /// Adds the CompanyPreferences.PrintPaymentSchedulesOnInvoicePdf boolean flag
    /// (default true).
    /// </summary>
    [Migration(315)]
    public class V315Upgrade : VersionUpgrade
	{
		protected override void AddNewSchema()
        {
                        // Existing rows receive true when the column is added, so this flag starts
                        // on. This is the reverse of the false default that migration 314 uses for
                        // its appendix flag.
                        Alter.Table(CompanyPreferencesTableName)
                .AddColumn(PrintPaymentSchedulesOnInvoicePdfColumnName)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(true);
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
                public const string CompanyPreferencesTableName = "CompanyPreferences";
        public const string PrintPaymentSchedulesOnInvoicePdfColumnName = "PrintPaymentSchedulesOnInvoicePdf";
    }
}
