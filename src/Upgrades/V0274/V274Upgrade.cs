/*
 * Widens IdentifierSequence.Prefix to a nullable string of up to 10 characters and adds a non-null
 * SeparateSalesIdentifiers flag to CompanyPreferences that defaults to false. It then seeds one
 * identifier sequence for each entry in NewSequences. For each entry, the data step inserts a
 * SequenceNumber row that starts at zero. It reads back the identity value just generated on the
 * same connection, then inserts an IdentifierSequence row that points at that value. The insert
 * and the identity read must stay in that order on one connection, because the read returns the
 * most recent identity produced there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FluentMigrator;
using FluentMigrator.Infrastructure.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.V0274
{
    [Migration(274)]
    public class V274Upgrade : VersionUpgrade
    {
        public const string CompanyPreferencesTable = "CompanyPreferences";
        public const string SeparateSalesIdentifiersColumn = "SeparateSalesIdentifiers";
        public const string IdentifierSequenceTable = "IdentifierSequence";
        public const string PrefixColumn = "Prefix";

        /// <summary>
        /// Maps event type to prefix, and each entry yields one SequenceNumber row and one
        /// IdentifierSequence row. For example, {17, "QU"} produces EventType 17 and Prefix "QU".
        /// </summary>
        public static Dictionary<int, string> NewSequences = new Dictionary<int, string>
        {
            {17, "QU"},
            {18, "SO"},
            {19, "INV"}
        };

        protected override void AddNewSchema()
        {
            Alter
                .Table(IdentifierSequenceTable)
                    .AlterColumn(PrefixColumn)
                        .AsString(10)
                        .Nullable();

            // The false default lets a NOT NULL column be added to a table that already holds
            // rows.
            Alter
                .Table(CompanyPreferencesTable)
                    .AddColumn(SeparateSalesIdentifiersColumn).AsBoolean().NotNullable().WithDefaultValue(false);
        }

        protected override void AlterData()
        {
            // Execute.WithConnection hands this callback an IDbConnection, and every command below
            // is created from it, so they all share one session.
            Execute.WithConnection(AddIdentifierSequenceNumbers);
        }

        private void AddIdentifierSequenceNumbers(IDbConnection connection)
        {
            foreach (var sequence in NewSequences)
            {
                InsertIntoSequenceNumberTable(connection);

                var sequenceNumberRecordId = GetMaxRecordId(connection);

                InsertIntoIdentifierSequenceTable(connection, sequenceNumberRecordId, sequence);
            }
        }

        private static int? GetMaxRecordId(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT @@IDENTITY";
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        private static void InsertIntoSequenceNumberTable(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO SequenceNumber(LastNumber) VALUES (0)";
                command.ExecuteNonQuery();
            }
        }

        private void InsertIntoIdentifierSequenceTable(IDbConnection connection, int? sequenceNumberRecordId,
            KeyValuePair<int, string> sequence)
        {
            using (var command = connection.CreateCommand())
            {
                // The format specifier '00000000', the maximum value 9999999999999 and Type 1 are
                // the same for every seeded row. Only the sequence number id, event type and
                // prefix come from parameters.
                command.CommandText = @"INSERT INTO IdentifierSequence(SequenceNumberId, EventType, FormatSpecifier, MaxValue, Prefix, Type) VALUES (@SequenceNumberRecordId, @EventType, '00000000', 9999999999999, @Prefix, 1)";
                AddParameter(command, "@SequenceNumberRecordId", sequenceNumberRecordId);
                AddParameter(command, "@EventType", sequence.Key);
                AddParameter(command, "@Prefix", sequence.Value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creating the parameter from the command gives a provider-specific parameter type, so the
        /// helper works with whichever IDbConnection is supplied.
        /// </summary>
        private void AddParameter(IDbCommand command, string parameterName, object value)
        {
            var idParameter = command.CreateParameter();
            idParameter.ParameterName = parameterName;
            idParameter.Value = value;
            command.Parameters.Add(idParameter);
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
