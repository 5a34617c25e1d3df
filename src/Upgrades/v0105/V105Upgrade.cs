/*
 * Declares migration 105. The schema step adds CompanySettings.SuperStatus and User.IsReadOnly,
 * then creates RoleEntitlement with two indexes, and the constraints step ties
 * RoleEntitlement.RoleId to Role. The data step runs FixIdentifierSequenceNumbers on the open
 * connection. It finds a SequenceNumber row shared by several IdentifierSequence rows, copies its
 * LastNumber into a new row, and repoints one sharing row at the copy.
 */
using JetBrains.Annotations;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using System;
using System.Data;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0105
{
    [Migration(0105)]
    [UsedImplicitly]
    public class V105Upgrade : VersionUpgrade
    {
        private const string RecordId = "RecordID";
        private const string CompanySettingsTable = "CompanySettings";
        private const string SuperStatusColumn = "SuperStatus";
        private const string UserTable = "User";
        private const string IsReadOnlyColumn = "IsReadOnly";
        private const string RoleEntitlementTable = "RoleEntitlement";
        /// <summary>
        /// nameof yields the identifier's own text, so RoleId holds "RoleId", and the same goes for
        /// the three constants below.
        /// </summary>
        private const string RoleId = nameof(RoleId);
        private const string EntitlementId = nameof(EntitlementId);
        private const string IsReadOnly = nameof(IsReadOnly);
        private const string DeltaToggle = nameof(DeltaToggle);
        private const string RoleTable = "Role";
        private const string DbColumnChgCtr = "ChangeCtr";

        protected override void AddNewSchema()
        {
            Alter.Table(CompanySettingsTable)
                .AddColumn(SuperStatusColumn).AsInt32().NotNullable().WithDefaultValue(0);

            Alter.Table(UserTable)
                .AddColumn(IsReadOnlyColumn).AsBoolean().NotNullable().WithDefaultValue(false);

            Create.Table(RoleEntitlementTable).WithCommonColumns()
                .WithColumn(RoleId).AsInt32().NotNullable()
                .WithColumn(EntitlementId).AsInt32().NotNullable()
                .WithColumn(IsReadOnly).AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn(DeltaToggle).AsBoolean().NotNullable().WithDefaultValue(false);            
            // ChangeCtr is not among the columns listed above, so this index relies on the table
            // already having it.
            Create.Index($"IX_{RoleEntitlementTable}_{DbColumnChgCtr}")
                .OnTable(RoleEntitlementTable)
                .OnColumn(DbColumnChgCtr).Descending();
            // Composite index on RoleId then EntitlementId. It is not unique, so a role may list
            // the same entitlement twice.
            Create.Index($"IX_{RoleId}_{RoleEntitlementTable}")
                .OnTable(RoleEntitlementTable)
                .OnColumn(RoleId).Ascending()
                .OnColumn(EntitlementId).Ascending()
                .WithOptions().NonClustered();
        }
        protected override void AlterData()
        {
            Execute.WithConnection(FixIdentifierSequenceNumbers);
        }
        protected override void ApplyConstraints()
        {
           Create.ForeignKey($"FK_{RoleTable}_{RoleId}")
                 .FromTable(RoleEntitlementTable).ForeignColumn(RoleId)
                 .ToTable(RoleTable).PrimaryColumn(RecordId);
        }  
        protected override void DropObsoleteSchema()
        {
    
        }

        private void FixIdentifierSequenceNumbers(IDbConnection conn)
        {

            // The fix stops early whenever a lookup returns null. The insert must come before
            // GetMaxRecordId, because that call reads the identity value the insert generated.
            int? lastSeqNumber = GetLastNumberFromSeqNumber(conn);

            if (lastSeqNumber == null)
            {
                return;
            }

            InsertValueToSequenceNumberTable(conn, lastSeqNumber);

            int? maxRecordId = GetMaxRecordId(conn);

            if (maxRecordId == null)
            {
                return;
            }

            UpdateIdentifierSequenceTable(conn, maxRecordId);

        }

        private static int? GetLastNumberFromSeqNumber(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                // Picks the LastNumber of a SequenceNumber row that more than one
                // IdentifierSequence row of event type 1 or 5 refers to.
                command.CommandText = "SELECT TOP(1) LastNumber FROM SequenceNumber WHERE RecordID IN (SELECT SequenceNumberId FROM IdentifierSequence Where EventType = 1 or EventType= 5 GROUP BY SequenceNumberId HAVING COUNT(*) > 1)";
                var result = command.ExecuteScalar();
                // If there is no shared row, or LastNumber is NULL, the method returns null and
                // the fix is skipped.
                if (result == null || result == DBNull.Value)
                {
                    return null;
                }
                return Convert.ToInt32(result);
            }
        }

        private void InsertValueToSequenceNumberTable(IDbConnection connection, int? lastNumber)
        {
            using (var command = connection.CreateCommand())
            {
                // The new row starts at the shared row's LastNumber, so numbering continues from
                // the same point for the row moved onto it.
                command.CommandText = "INSERT INTO SequenceNumber(LastNumber) VALUES (@LastNumber)";
                AddParameter(command, "@LastNumber", lastNumber);
                command.ExecuteNonQuery();
            }
        }

        private static int? GetMaxRecordId(IDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                // @@IDENTITY returns the last identity value generated in this session, which the
                // fix uses as the new SequenceNumber row's RecordID.
                command.CommandText = "SELECT @@IDENTITY";
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        private void UpdateIdentifierSequenceTable(IDbConnection connection, int? sequenceNumberRecordId)
        {
            using (var command = connection.CreateCommand())
            {
                // Repoints only the highest-RecordID IdentifierSequence row among those sharing a
                // SequenceNumberId, whatever its event type; the tab keeps "IdentifierSequence"
                // and "WHERE" apart in the joined string. Example: rows 7 and 9 share
                // SequenceNumberId 3 with LastNumber 42. A new row 12 gets LastNumber 42, row 9 is
                // set to 12, and row 7 keeps 3.
                command.CommandText = "UPDATE IdentifierSequence " +
                                      "SET SequenceNumberId = @SequenceNumberRecordId " +
                                      "WHERE RecordID IN (SELECT TOP(1) RecordID FROM IdentifierSequence" +
                                      "\tWHERE SequenceNumberId IN (SELECT SequenceNumberId FROM IdentifierSequence GROUP BY SequenceNumberId HAVING COUNT(*) > 1) ORDER BY RecordID DESC)";

                AddParameter(command, "@SequenceNumberRecordId", sequenceNumberRecordId);
                command.ExecuteNonQuery();
            }
        }

        private void AddParameter(IDbCommand command, string parameterName, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
