namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0097
{
    using FluentMigrator;

    using VALNEVIK.Huxley.DataUpgrader.Extensions;

    /// <summary>
    /// To handle unicode strings we add new tables with NVARCHAR MAX (1,073,741,823) rather than running MOAs
    /// that would need to inspect each table and alter the relevant columns.
    /// </summary>
    [Migration(97)]
    public class V97Upgrade : VersionUpgrade
    {
        public const int UnicodeTextCapacity = 1_073_741_823;

        private const string PayRunDocumentTable = "PayRunDocument";

        private const string ActivePayRunColumn = "ActivePayRun";

        private const string ReferenceDataColumn = "ReferenceData";

        protected override void AddNewSchema()
        {
            // int.MaxValue asks for the unbounded Unicode string type (NVARCHAR(MAX) on SQL
            // Server) instead of a fixed length. Both columns are nullable, so a row needs neither
            // value when inserted.
            Create.Table(PayRunDocumentTable)
                  .WithCommonColumns()
                  .WithColumn(ActivePayRunColumn)
                  .AsString(int.MaxValue)
                  .Nullable()
                  .WithColumn(ReferenceDataColumn)
                  .AsString(int.MaxValue)
                  .Nullable();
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
    }
}
