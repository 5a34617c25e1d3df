/*
 * Alters the CompanyPreferences table in AddNewSchema by adding one boolean column; the other
 * three steps are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0314
{
    /// <summary>
    /// Adds the CompanyPreferences.PrintOnlinePaymentInvoicePdfAppendix boolean flag
    /// (default false), added as a NotNullable column with a default.
    /// </summary>
    [Migration(314)]
    public class V314Upgrade : VersionUpgrade
	{
		protected override void AddNewSchema()
        {
                        // The default lets the non-nullable column be added to a table that
                        // already has rows: each existing row is filled with false, so the flag
                        // starts off.
                        Alter.Table(CompanyPreferencesTableName)
                .AddColumn(PrintOnlinePaymentInvoicePdfAppendixColumnName)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);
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
        public const string PrintOnlinePaymentInvoicePdfAppendixColumnName = "PrintOnlinePaymentInvoicePdfAppendix";
    }
}
