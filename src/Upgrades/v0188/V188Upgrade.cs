/*
 * Migration 188 rebuilds two covering indexes. One is on BusinessEventLine by Type and includes
 * ParentBusinessEventId. The other is on BusinessEvent by Type and DateOccurred and includes six
 * further columns. Nothing happens on SQL CE; on other servers each index is deleted if present
 * and then created again. The other three stages are empty.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using System;
using System.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0188
{
    [Migration(188)]
    public class V188Upgrade : VersionUpgrade
    {

        /// <summary>
        /// These are static fields read when AddNewSchema runs, so changing them changes which
        /// indexes are dropped and created.
        /// </summary>
        public static string BusinessEventLineIndexName = "TX_BusinessEventLine_Type";

        public static string BusinessEventLineTableName = "BusinessEventLine";
        public static string BusinessEventLineIndexColumnName = "Type";
        public static string BusinessEventLineIndexIncludeColumnName = "ParentBusinessEventId";

        public static string BusinessEventIndexName = "IX_BusinessEvent_Type_DateOccurred";

        public static string BusinessEventTableName = "BusinessEvent";
        public static string BusinessEventIndexColumnName1 = "Type";
        public static string BusinessEventIndexColumnName2 = "DateOccurred";
        /// <summary>
        /// The included columns are read by position, 0 through 5, below. The array must therefore
        /// hold at least six names: fewer throws IndexOutOfRangeException, and any extra names are
        /// ignored.
        /// </summary>
        public static string[] BusinessEventIndexColumnIncludeNames = { "CardId", "AllocatedAmount", "AppliedAmount", "CachedAmount", "CachedTaxAmount", "DeliveryIntention" };

        protected override void AddNewSchema ()
        {
            // Only non-CE servers get these indexes, because included columns are a SQL Server
            // index feature.
            if ( !IsSqlCe )
            {
                //S411: add new index for business event type and card id

                //Delete index first if exits as we have ditched online business event since it isn't required goin forward for upi 2.2
                Delete.Index( BusinessEventLineIndexName ).IfExists().OnTable( BusinessEventLineTableName );
                // Deleting both indexes first means the IfNotExists checks below find no older
                // definition to keep, so the definitions that follow replace it.
                Delete.Index( BusinessEventIndexName ).IfExists().OnTable( BusinessEventTableName );

                // The key is Type ascending with ParentBusinessEventId as an included column, so a
                // query filtering by type can read the parent id from the index alone.
                Create.Index( BusinessEventLineIndexName )
                    .OnTable( BusinessEventLineTableName ).OnColumn( BusinessEventLineIndexColumnName ).Ascending()
                     .Include( BusinessEventLineIndexIncludeColumnName )
                     .WithOptions()
                     .IfNotExists().SqlAzureOnly();

                // The key order is Type then DateOccurred, so a seek must filter on Type. The six
                // included columns are stored only at the index leaf level.
                Create.Index( BusinessEventIndexName )
                    .OnTable( BusinessEventTableName ).OnColumn( BusinessEventIndexColumnName1 ).Ascending()
                    .OnColumn( BusinessEventIndexColumnName2 ).Ascending()
                    .Include( BusinessEventIndexColumnIncludeNames[0] )
                    .Include( BusinessEventIndexColumnIncludeNames[1] )
                    .Include( BusinessEventIndexColumnIncludeNames[2] )
                    .Include( BusinessEventIndexColumnIncludeNames[3] )
                    .Include( BusinessEventIndexColumnIncludeNames[4] )
                    .Include( BusinessEventIndexColumnIncludeNames[5] )
                    .WithOptions()
                    .IfNotExists().SqlAzureOnly();
            }
        }

        protected override void AlterData ()
        {
        }

        protected override void ApplyConstraints ()
        {
        }

        protected override void DropObsoleteSchema ()
        {
        }
    }
}
