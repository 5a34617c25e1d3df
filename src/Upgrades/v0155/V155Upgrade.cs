/*
 * Migration 155 adds two covering indexes, one on BusinessEvent and one on Card, both built with
 * the IfNotExists option; the other three phases are empty.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0155
{
    using FluentMigrator;

    [Migration(155)]
    public class V155Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            // The key order Type, CardId, ReferenceForCard and record id serves lookups that
            // filter on the leading columns. The included amount, date, description and terms
            // columns are stored in the index itself, so queries that read only these fields need
            // no lookup into the table.
            this.Create.Index("IX_BusinessEvent_Type_CardId_ReferenceForCard_RecordID_WITH_INCLUDES")
                .OnTable("BusinessEvent")
                .OnColumn("Type").Ascending()
                .OnColumn("CardId").Ascending()
                .OnColumn("ReferenceForCard").Ascending()
                .OnColumn(RecordId_Column).Ascending()
                .Include("AppliedAmount")
                .Include("AppliedAmountForeign")
                .Include("CachedAmount")
                .Include("CachedAmountForeign")
                .Include("CachedTaxAmount")
                .Include("CachedTaxAmountForeign")
                .Include(ChangeCtr_Column)
                .Include("DateOccurred")
                .Include("Description")
                .Include("TermsId")
                .WithOptions().IfNotExists();
            
            // Only CardType is a key column here; the record id, change counter and
            // PaymentDetailsId are included columns, and this index also carries the SqlAzureOnly
            // option.
            this.Create.Index("IX_Card_CardType_WITH_INCLUDES")
                .OnTable("Card")
                .OnColumn("CardType").Ascending()
                .Include(RecordId_Column)
                .Include(ChangeCtr_Column)
                .Include("PaymentDetailsId")
                .WithOptions().IfNotExists().SqlAzureOnly();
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
