/*
 * Adds a super service status to CompanySettings and creates LiveCardRegistration, a table that
 * ties a Card record to an integer info hash and a registration id. AddNewSchema builds the new
 * table and indexes it on CardId. Its foreign key to Card is declared separately in
 * ApplyConstraints.
 */
using FluentMigrator;
using static VALNEVIK.Huxley.DataUpgrader.Extensions.MigrationExtensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0108
{
    [Migration(108)]
    public class V108Upgrade : VersionUpgrade
    {
        private const string CompanySettingsTable = "CompanySettings";
        private const string SuperStatusColumn = "SuperServiceStatus";

        private const string CardTable = "Card";
        private const string LiveCardRegistrationTable = "LiveCardRegistration";
        private const string CardIdColumn = "CardId";
        private const string CardInfoHashColumn = "CardInfoHash";
        private const string RegistrationIdColumn = "RegistrationId";

        protected override void AddNewSchema()
        {
            // Existing CompanySettings rows take the default 0 for the new NOT NULL column.
            Alter.Table(CompanySettingsTable).AddColumn(SuperStatusColumn).AsInt32().NotNullable().WithDefaultValue(0);

            Create.Table(LiveCardRegistrationTable).WithCommonColumns()
                .WithColumn(CardIdColumn).AsInt32().NotNullable()
                .WithColumn(CardInfoHashColumn).AsInt32().NotNullable()
                .WithColumn(RegistrationIdColumn).AsInt32().NotNullable();

            // The name resolves to IX_LiveCardRegistration_CardId; it covers the column used by
            // the Card foreign key.
            Create.Index(string.Format("IX_{0}_{1}", LiveCardRegistrationTable, CardIdColumn)).OnTable(LiveCardRegistrationTable)  .OnColumn(CardIdColumn).Ascending();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
            // Every CardId must match the RecordId_Column value of an existing Card row.
            Create.ForeignKey("FK_LiveCardRegistration_Card").FromTable(LiveCardRegistrationTable)
                .ForeignColumn(CardIdColumn).ToTable(CardTable).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
