/*
 * Adds a non-nullable StandardCostTaxInclusive flag to PurchasedItem and then sets it for every
 * row from company-level settings. The schema step gives the column a default of true so that
 * existing rows can receive it. The data step registers UpdateStandardCostTaxInclusive, which
 * reads CompanySettings, CompanyPreferences and Licence through the processor and issues a single
 * UPDATE.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using System.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0201
{
    [Migration(201)]
    public class V201Upgrade : VersionUpgrade
    {
        public const string PurchasedItemTable = "PurchasedItem";
        public const string StandardCostTaxInclusiveColumn = "StandardCostTaxInclusive";
        private const int NzComplianceRegion = 64;

        #region Schema
        protected override void AddNewSchema()
        {
            Alter.Table(PurchasedItemTable).AddColumn(StandardCostTaxInclusiveColumn).AsBoolean().NotNullable().WithDefaultValue(true);
        }

        #endregion

        #region AlterData
        protected override void AlterData()
        {
            Task.Add(UpdateStandardCostTaxInclusive);
        }

        private static void UpdateStandardCostTaxInclusive(IMigrationProcessor processor)
        {
            var sql = "SELECT TOP 1 ExcludeARLForms FROM CompanySettings";
            // FirstOrDefault yields false when the table has no rows, so a missing settings row
            // counts as an unset flag.
            bool excludeARLForms = processor.ExecuteQuery<bool>(sql).FirstOrDefault();
            sql = "SELECT TOP 1 UseAlphaAccountIdentifier FROM CompanyPreferences";
            bool isPoundMode = processor.ExecuteQuery<bool>(sql).FirstOrDefault();

            string query;
            if (excludeARLForms && isPoundMode)
            {
                query = "UPDATE PurchasedItem SET [StandardCostTaxInclusive]=1";
            }
            else
            {
                sql = "SELECT TOP 1 ComplianceRegion FROM Licence";
                // Read as int? so that a NULL value or an empty Licence table gives null, which
                // fails HasValue and sets the flag to 1. Example: both flags false and region 64
                // gives 0, while region 61 gives 1.
                int? complianceRegion = processor.ExecuteQuery<int?>(sql).FirstOrDefault();
                if (complianceRegion.HasValue && (complianceRegion.GetValueOrDefault() == NzComplianceRegion))
                {
                    query = "UPDATE PurchasedItem SET [StandardCostTaxInclusive]=0";
                }
                else
                {
                    query = "UPDATE PurchasedItem SET [StandardCostTaxInclusive]=1";
                }
            }

            // The UPDATE has no WHERE clause, so it overwrites the flag on every PurchasedItem
            // row.
            processor.ExecuteNonQuery(query);
        }

        #endregion

        #region Constraints
        protected override void ApplyConstraints()
        {
        }

        #endregion

        #region Cleanup
        protected override void DropObsoleteSchema()
        {
        }
        #endregion
    }
}
