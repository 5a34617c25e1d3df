/*
 * Sets SuperannuationFund.IsPaySuperFund on every fund row during the data step. It first reads
 * SuperStatus from the first CompanySettings row to decide whether the file is registered for
 * super, then rewrites each fund row with its own UPDATE keyed by its record id. A fund gets 1
 * only when the file is registered and the fund has a non-empty SuperProductName; every other row
 * gets 0, so any earlier value is always overwritten.
 */
using System.Data;
using VALNEVIK.Huxley.DataUpgrader.Upgrades.v0122;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0123;

[Migration(123)]
public class V123Upgrade : VersionUpgrade
{
    private const string CompanySettingsTable = "CompanySettings";
    private const string SuperannuationFundTable = "SuperannuationFund";
    private const string SuperStatusColumn = "SuperStatus"; 
    private const string IsPaySuperFundColumn = "IsPaySuperFund";

    /// <summary>
    /// A SuperStatus equal to this value is the only one treated as registered.
    /// </summary>
    private const int RegisteredForSuperFlag = 20;
    //Get all the super funds to update the SuperAnnuationFund.IsPaySuperFund column
    private const string GetSuperProducts = $"select * from {SuperannuationFundTable}";

    protected override void AddNewSchema()
    {
    }

    protected override void AlterData()
    {
        // The work is passed as a method that takes an IMigrationProcessor, because it must read
        // rows back before it can decide what to write.
        Task.Add(UpdateSuperFundsData);
    }

    private static void UpdateSuperFundsData(IMigrationProcessor processor)
    {
        var registeredForSuper = FileRegisteredForSuper(processor);
        UpdateIsSuperFundColumn(processor, registeredForSuper);
    }
    private static bool FileRegisteredForSuper(IMigrationProcessor processor)
    {
        // first work out if the data file is supporting super, if not we set all super funds to Non-SuperStream Funds
        var getSuperStatus = new SelectDataExpressionBuilder()
            .Column(SuperStatusColumn)
            .From(CompanySettingsTable)
            .Where(new { });
        // Only the first row is read; an empty CompanySettings table gives null, and the file then
        // counts as not registered.
        dynamic superStatus = processor.Process(getSuperStatus).FirstOrDefault();

        if (superStatus == null)
        {
            return false;
        }

        return superStatus.SuperStatus == RegisteredForSuperFlag;
    }

    private static void UpdateIsSuperFundColumn(IMigrationProcessor processor, bool isRegisteredForSuper)
    {
        var dataSet = processor.Read(GetSuperProducts);
        if (dataSet.Tables.Count == 0) return;

        foreach (DataRow row in dataSet.Tables[0].Rows)
        {
            string superProductName = null;
            // A DBNull name is left as null, which the check below treats the same as an empty
            // name.
            if (!DBNull.Value.Equals(row["SuperProductName"]))
            {
                superProductName = (string)row["SuperProductName"];
            }

            // Example: a registered file with name "X" gives 1; a name that is null or empty gives
            // 0; an unregistered file gives 0 whatever the name.
            var paySuperFund =
                isRegisteredForSuper && !string.IsNullOrEmpty(superProductName) ? 1 : 0;

            var colsToSet = new List<KeyValuePair<string, object>>()
            {
                new (IsPaySuperFundColumn, paySuperFund)
            };
            
            var where = new List<KeyValuePair<string, object>>()
            {
                new (RecordId_Column, row[RecordId_Column])
            };

            var update = new UpdateDataExpression()
            {
                TableName = SuperannuationFundTable, 
                Set = colsToSet, 
                Where = where,
            };

            processor.Process(update);
        }
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
