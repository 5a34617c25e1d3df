/*
 * Migration 184 removes the unique index or constraint UQ_BankFeedJournalLine_JournalLineId from
 * BankFeedJournalLine. On SQL CE, AlterData also drops the foreign key from JournalLineId to
 * JournalLine.RecordId, and ApplyConstraints then recreates it. Other servers run guarded T-SQL
 * instead, and their foreign key is left untouched.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using System;
using System.Data;
using System.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0184
{
    [Migration(184)]
    public class V184Upgrade : VersionUpgrade
    {
        public const string BankFeedJournalLineTable = "BankFeedJournalLine";
        public const string JournalLineColumn = "JournalLineId";
        public const string ForeignKey = "FK_BankFeedJournalLine_JournalLine";

        public const string JournalLineTable = "JournalLine";
        public const string JournalLineRecordIdColumn = "RecordId";

        protected override void AddNewSchema ()
        {
        }

        protected override void AlterData ()
        {
            //Since this was created and migration failed in future release we just make sure it is remove before final build releases are complete
            string indexName = string.Format( "UQ_{0}_{1}", BankFeedJournalLineTable, JournalLineColumn );

            // On SQL CE the foreign key is deleted before the index. Only the index delete has an
            // IfExists guard, so the foreign key must already be present here.
            if ( IsSqlCe )
            {
                Delete.ForeignKey( ForeignKey ).OnTable( BankFeedJournalLineTable );
                Delete.Index( indexName ).IfExists().OnTable( BankFeedJournalLineTable );
            }
            else
            {
                // The name is looked up first in sys.key_constraints, where a unique constraint is
                // dropped with ALTER TABLE. Otherwise it is looked up in sys.indexes, where a
                // plain index is dropped. If it exists in neither, nothing runs, so the step can
                // be repeated safely.
                Execute.Sql( string.Format( @"
                    IF EXISTS (SELECT 1 FROM sys.key_constraints WHERE parent_object_id = OBJECT_ID('[{0}]') AND name = '{1}')
                    BEGIN
                        ALTER TABLE [{0}] DROP CONSTRAINT [{1}]
                    END
                    ELSE IF EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID('[{0}]') AND name = '{1}')
                    BEGIN
                        DROP INDEX [{1}] ON [{0}]
                    END", BankFeedJournalLineTable, indexName ) );
            }
        }

        protected override void ApplyConstraints ()
        {
            // Only SQL CE had its foreign key removed in AlterData, so only SQL CE gets it back.
            if ( IsSqlCe )
            {
                Create.ForeignKey( ForeignKey ).FromTable( BankFeedJournalLineTable ).ForeignColumn( JournalLineColumn )
                    .ToTable( JournalLineTable ).PrimaryColumn( JournalLineRecordIdColumn )
                    .OnDeleteOrUpdate( Rule.None ); //SqlCE doesn't support on delete, recursive referential
            }
        }

        protected override void DropObsoleteSchema ()
        {
        }
    }
}
