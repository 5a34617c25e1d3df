/*
 * Adds a nullable LastReferenceId text column to SequenceNumber and fills it for each sequence
 * number that has a matching IdentifierSequence row. AddNewSchema creates the column. AlterData
 * registers a processor task that reads the joined rows and builds a reference string from the
 * trimmed prefix and the last number, formatted by the sequence's format specifier. The task then
 * writes that string back by RecordId.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using FluentMigrator;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0190
{

    [Migration(190)]
    public class V190Upgrade : VersionUpgrade
    {
        public const string SequenceNumberTable = "SequenceNumber";
        public const string LastReferenceIdColumn = "LastReferenceId";

        protected override void AddNewSchema()
        {
            this.Alter.Table(SequenceNumberTable)
                .AddColumn(LastReferenceIdColumn)
                .AsString(Default_String_Size)
                .Nullable();
        }

        protected override void AlterData()
        {
            this.Task.Add(UpdateLastReferenceIdInSequenceNumberTable);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }

        private static void UpdateLastReferenceIdInSequenceNumberTable(IMigrationProcessor processor)
        {
            const string sequenceNumberQuery = @"SELECT SequenceNumber.RecordId, 
                                IdentifierSequence.Prefix, 
                                IdentifierSequence.FormatSpecifier, 
                                SequenceNumber.LastNumber
                                FROM SequenceNumber 
                                INNER JOIN IdentifierSequence
                                ON SequenceNumber.RecordId = IdentifierSequence.SequenceNumberId";

            // Because this is an inner join, a sequence number with no IdentifierSequence row is
            // not returned and its LastReferenceId stays null. One with several matches is updated
            // once per match, so the last row processed wins.
            var sequenceNumberQueryResult = processor.ExecuteQuery<SequenceNumber>(sequenceNumberQuery).ToList();

            if (!sequenceNumberQueryResult.Any())
            {
                return;
            }

            foreach (var sequenceNumber in sequenceNumberQueryResult)
            {
                // Issues one UPDATE per row, keyed on RecordId_Column, that sets only the new
                // column.
                processor.Process(new FluentMigrator.Expressions.UpdateDataExpression
                {
                    TableName = SequenceNumberTable,
                    Set = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>(LastReferenceIdColumn, GetLastReferenceId(sequenceNumber))
                    },
                    Where = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>(RecordId_Column, sequenceNumber.RecordId)
                    }
                });
            }
        }

        private static string GetLastReferenceId(SequenceNumber sequenceNumber)
        {
            // A null, empty or whitespace-only specifier falls back to plain digits: prefix "INV "
            // with LastNumber 42 gives "INV42". A null prefix concatenates as empty, giving "42".
            if (string.IsNullOrEmpty(sequenceNumber.FormatSpecifier?.Trim()))
            {
                return sequenceNumber.Prefix?.Trim() + sequenceNumber.LastNumber.ToString();
            }

            // With specifier "0000", the same values give "INV" + "0042" = "INV0042". The
            // specifier itself is not trimmed.
            return sequenceNumber.Prefix?.Trim() + sequenceNumber.LastNumber.ToString(sequenceNumber.FormatSpecifier);
        }

        internal class SequenceNumber
        {
            internal int RecordId { get; set; }
            internal string Prefix { get; set; }
            internal string FormatSpecifier { get; set; }
            internal int LastNumber { get; set; }
        }
    }
}
