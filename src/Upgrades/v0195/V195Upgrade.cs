/*
 * Makes ActivitySlip.Identifier a nullable string of the default size, then drops
 * SequenceNumber.LastReferenceId, the column that V190Upgrade added and filled. The data and
 * constraint phases are empty.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0195
{

    [Migration(195)]
    public class V195Upgrade : VersionUpgrade
    {
        public const string ActivitySlipTable = "ActivitySlip";
        public const string IdentifierColumn = "Identifier";
        public const string SequenceNumberTable = "SequenceNumber";
        public const string LastReferenceIdColumn = "LastReferenceId";


        protected override void AddNewSchema()
        {
            this.Alter.Table(ActivitySlipTable).AlterColumn(IdentifierColumn).AsString(Default_String_Size).Nullable();
        }

        protected override void AlterData()
        {
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
            // This runs in the drop phase, and any values stored in LastReferenceId are lost with
            // the column.
            this.Delete.Column(LastReferenceIdColumn).FromTable(SequenceNumberTable);
        }
    }
}
