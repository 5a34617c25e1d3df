/*
 * Migration 287 replaces the DraftEntity column TaxablePaymentsReportingColumnName with a nullable
 * byte column named TaxablePaymentsReporting. Both steps run in AlterData. Each step first checks
 * whether its column exists, so a table that already has the new column, or has already lost the
 * old one, skips that step. The other three overrides are empty.
 */
using System.Runtime.CompilerServices;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0287
{
    [Migration(287)]
    public class V287Upgrade : VersionUpgrade
    {
        public const string OldTaxablePaymentsReportingName = "TaxablePaymentsReportingColumnName";
        public const string NewTaxablePaymentsReportingName = "TaxablePaymentsReporting";

        public const string DraftEntityTableName = "DraftEntity";
        
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            // Adding the new column comes before dropping the old one. Because the new column is
            // nullable, existing DraftEntity rows get null and no default is needed.
            if (!Schema.Table(DraftEntityTableName).Column(NewTaxablePaymentsReportingName).Exists())
            {
                Alter.Table(DraftEntityTableName)
                    .AddColumn(NewTaxablePaymentsReportingName)
                    .AsByte()
                    .Nullable();
            }
            
            if (Schema.Table(DraftEntityTableName).Column(OldTaxablePaymentsReportingName).Exists())
            {
                Delete.Column(OldTaxablePaymentsReportingName).FromTable(DraftEntityTableName);
            }
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }
        
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
