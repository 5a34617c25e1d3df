/*
 * Makes several separate changes. It adds a nullable Description column to BankFeedRuleAllocation
 * and a unique index over BusinessEventId, OccurredAt and Type on BusinessEventLifeTimeEvent. It
 * recomputes StandardCostTaxInclusive for every PurchasedItem row using the same rules as
 * V201Upgrade. It replaces that column's default with 1, using SQL chosen by IsSqlCe. Its cleanup
 * step drops the three single-column indexes that V202Upgrade created.
 */
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using System;
using System.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0207
{
    [Migration(207)]
    public class V207Upgrade : VersionUpgrade
    {
        private const int NzComplianceRegion = 64;
        public const string BusinessEventLifeTimeEventTable = "BusinessEventLifeTimeEvent";
        public const string IndexBusinessEventId = "IX_BusinessEventLifeTimeEvent_BusinessEventId";
        public const string IndexOccurredAt = "IX_BusinessEventLifeTimeEvent_OccurredAt";
        public const string IndexType = "IX_BusinessEventLifeTimeEvent_Type";
        public const string IndexBusinessEventOccurredAtType = "UQ_BusinessEventLifeTimeEvent_BusinessEventOccurredAtType";
        public const string BusinessEventIdColumn = "BusinessEventId";
        public const string TypeColumn = "Type";
        public const string OccurredAtColumn = "OccurredAt";
        public const string PurchasedItemTable = "PurchasedItem";
        public const string StandardCostTaxInclusiveColumn = "StandardCostTaxInclusive";
        public const string TableBankFeedAllocation = "BankFeedRuleAllocation";
        public const string ColumnDescription = "Description";

        #region Schema
        protected override void AddNewSchema()
        {
            Alter.Table(TableBankFeedAllocation).AddColumn(ColumnDescription).AsString(1000).Nullable();

            // Creating the index fails if existing rows already share the same BusinessEventId,
            // OccurredAt and Type, so any such duplicates must be removed before this runs.
            Create.Index(IndexBusinessEventOccurredAtType).OnTable(BusinessEventLifeTimeEventTable)
                .OnColumn(BusinessEventIdColumn).Ascending()
                .OnColumn(OccurredAtColumn).Ascending()
                .OnColumn(TypeColumn).Ascending().WithOptions().Unique();
        }

        #endregion

        #region AlterData

        protected override void AlterData()
        {
            Task.Add(UpdateStandardCostTaxInclusive);
        }

        /// <summary>
        /// Uses the same decision as V201Upgrade. The flag is 1 when both settings flags are true.
        /// Otherwise it is 0 only when Licence.ComplianceRegion equals NzComplianceRegion, and 1
        /// for any other or missing region. It overwrites any values the rows already hold.
        /// </summary>
        private static void UpdateStandardCostTaxInclusive(IMigrationProcessor processor)
        {
            var sql = "SELECT TOP 1 ExcludeARLForms FROM CompanySettings";
            // An empty result gives false through FirstOrDefault.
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

            processor.ExecuteNonQuery(query);
        }

        #endregion

        #region Constraints
        protected override void ApplyConstraints()
        {
            // SQL CE accepts DROP DEFAULT and SET DEFAULT directly on a column. SQL Server stores
            // a default as a named constraint, which must be found and dropped before a new
            // default can be added.
            if (this.IsSqlCe)
            {
                Execute.Sql("ALTER TABLE [PurchasedItem] ALTER COLUMN [StandardCostTaxInclusive] DROP DEFAULT");
                Execute.Sql("ALTER TABLE [PurchasedItem] ALTER COLUMN [StandardCostTaxInclusive] SET DEFAULT 1");
            }
            else
            {
                // Checks whether a default constraint exists on the column. If one does, it reads
                // the constraint's name through default_object_id and drops it with dynamic SQL,
                // because the name is not known ahead of time. When no default is present, nothing
                // is dropped.
                Execute.Sql(@"DECLARE @ObjectName NVARCHAR(100)
IF EXISTS(SELECT * FROM sysconstraints
  WHERE id=OBJECT_ID('PurchasedItem')
  AND COL_NAME(id,colid)='StandardCostTaxInclusive'
  AND OBJECTPROPERTY(constid, 'IsDefaultCnst')=1)    
  BEGIN
SELECT @ObjectName = OBJECT_NAME([default_object_id]) FROM SYS.COLUMNS
WHERE [object_id] = OBJECT_ID('[dbo].[PurchasedItem]') AND [name] = 'StandardCostTaxInclusive';
EXEC('ALTER TABLE [dbo].[PurchasedItem] DROP CONSTRAINT ' + @ObjectName)
END");

                // The new default gets a generated name, so any later change to it needs the same
                // lookup as above.
                Execute.Sql("ALTER TABLE [PurchasedItem] ADD DEFAULT 1 FOR StandardCostTaxInclusive");
            }
        }

        #endregion

        #region Cleanup
        protected override void DropObsoleteSchema()
        {
            // IfExists keeps these drops from failing when an index is absent. The unique index
            // added above also leads with BusinessEventId.
            Delete.Index(IndexBusinessEventId).IfExists().OnTable(BusinessEventLifeTimeEventTable);
            Delete.Index(IndexOccurredAt).IfExists().OnTable(BusinessEventLifeTimeEventTable);
            Delete.Index(IndexType).IfExists().OnTable(BusinessEventLifeTimeEventTable);
        }
        #endregion
    }
}
