/*
 * Migration 226 alters the Prefix column of the IdentifierSequence table to a nullable string of
 * at most five characters. Its data, constraint and drop steps are empty, so the column change is
 * its only effect.
 */
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0226
{
    [Migration(226)]
    public class V226Upgrade : VersionUpgrade
    {
        public const string IdentifierSequenceTable = "IdentifierSequence";
        public const string PrefixColumn = "Prefix";

        protected override void AddNewSchema()
        {
            Alter.Table(IdentifierSequenceTable).AlterColumn(PrefixColumn).AsString(5).Nullable();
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
