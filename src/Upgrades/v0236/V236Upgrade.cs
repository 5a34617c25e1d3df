/*
 * Migration 236 queues one data step. It sets both StpCategory and Stp2Category to 23 on payroll
 * categories of Type 10 with ContributionBasis 3. The OR filter skips rows that already hold 23 in
 * both columns, so a rerun updates nothing.
 */
using System;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0236
{
    [Migration(236)]
    public class V236Upgrade : VersionUpgrade
    {
        private const string UpdateStpCategoryToSuperGuarantee =
            "Update PayrollCategory set StpCategory=23, Stp2Category=23 where [Type]=10 and ContributionBasis=3 and (StpCategory != 23 or Stp2Category != 23)";

        private static void UpdateStpCategory(IMigrationProcessor processor)
        {
            processor.ExecuteNonQuery(UpdateStpCategoryToSuperGuarantee);
        }

        protected override void AddNewSchema()
        {
        }


        protected override void AlterData()
        {
            Task.Add(UpdateStpCategory);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
