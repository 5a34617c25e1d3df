/*
 * Migration 91 calls the AddUidColumnToTable extension once for each of nine tables, named by the
 * constants below, inside the schema step; the data, constraint and drop steps do nothing.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0091
{
    using FluentMigrator;

    using VALNEVIK.Huxley.DataUpgrader.Extensions;

    [Migration(91)]
    public class V91Upgrade : VersionUpgrade
    {
        /// <summary>
        /// Each table constant is referenced once in AddNewSchema, so covering another table takes
        /// a new constant and a matching call there.
        /// </summary>
        private const string DbTableAccount = "Account";

        private const string DbTableAccountingProperties = "AccountingProperties";

        private const string DbTableAccountRegister = "AccountRegister";

        private const string DbTableBusinessEvent = "BusinessEvent";

        private const string DbTableCard = "Card";

        private const string DbTableCategory = "Category";

        private const string DbTableCompanyDefaultAccount = "CompanyDefaultAccount";

        private const string DbTableJournalTransaction = "JournalTransaction";

        private const string DbTableTaxCode = "TaxCode";

        protected override void AddNewSchema()
        {
            // Every table in this list receives the same call, in the order written.
            this.AddUidColumnToTable(DbTableAccount);
            this.AddUidColumnToTable(DbTableAccountingProperties);
            this.AddUidColumnToTable(DbTableAccountRegister);
            this.AddUidColumnToTable(DbTableBusinessEvent);
            this.AddUidColumnToTable(DbTableCard);
            this.AddUidColumnToTable(DbTableCategory);
            this.AddUidColumnToTable(DbTableCompanyDefaultAccount);
            this.AddUidColumnToTable(DbTableJournalTransaction);
            this.AddUidColumnToTable(DbTableTaxCode);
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
