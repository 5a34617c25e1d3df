using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using FluentMigrator;
using FluentMigrator.Builders.Insert;
using FluentMigrator.Builders.Select;
using FluentMigrator.Expressions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0070
{
    /// <summary>
    /// This upgrade is for role based permissions for Log In Security Enhancement 
    /// </summary>
    [Migration(70)]
    public class V70Upgrade : VersionUpgrade
    {
        private const string JournalTransactionTable = "JournalTransaction";
        private const string RoleTable = "Role";
        private const string UserRoleTable = "UserRole";
        private const string UserAuditTable = "UserAudit";
        private const string UserProfileTable = "UserProfile";
        private const string UserTable = "User";
        private const string TaxInfoTable = "TaxInformation";
        private const string UserIdColumn = "UserId";
        private const string AuditDateOccurredColumn = "AuditDateOccurred";
        private const string AuditOperationTypeColumn = "AuditOperationType";
        private const string GroupIdColumn = "GroupId";
        private const string RowIntegrityColumn = "RowIntegrity";
        private const string IsSystemColumn = "IsSystem";
        private const string NameColumn = "Name";
        private const string DescriptionColumn = "Description";
        private const string DateOccurredColumn = "DateOccurred";
        private const string UserNameColumn = "UserName";
        private const string EventTypeColumn = "EventType";
        private const string SessionIdColumn = "SessionId";
        private const string RoleIdColumn = "RoleId";
        /// <summary>
        /// Used as the role name, as the user name looked up, and as the UserName on the audit row.
        /// </summary>
        private const string AdministratorString = "Administrator";

        /// <summary>
        /// Adds new schema.
        /// </summary>
        protected override void AddNewSchema()
        {
            // audit columns
            Alter.Table(JournalTransactionTable)
                .AddColumn(UserIdColumn).AsInt32().Nullable()
                .AddColumn(SessionIdColumn).AsGuid().Nullable()
                .AddColumn(AuditDateOccurredColumn).AsDateTime().Nullable()
                .AddColumn(AuditOperationTypeColumn).AsInt32().Nullable()
                .AddColumn(GroupIdColumn).AsInt32().Nullable()
                .AddColumn(RowIntegrityColumn).AsCustom(Binary_Column_32_Bytes).Nullable();
            
            // role columns
            Create.Table(RoleTable)
                .WithCommonColumns()
                .WithColumn(IsSystemColumn).AsBoolean().NotNullable()
                .WithColumn(NameColumn).AsString(Default_String_Size).Nullable()
                .WithColumn(DescriptionColumn).AsString(Default_Memo_Size).Nullable();

            // user audit columns
            Create.Table(UserAuditTable)
                .WithCommonColumns()
                .WithColumn(DateOccurredColumn).AsDateTime().NotNullable()
                .WithColumn(UserIdColumn).AsInt32().Nullable()
                .WithColumn(UserNameColumn).AsString(Default_String_Size).Nullable()
                .WithColumn(EventTypeColumn).AsInt32().NotNullable()
                .WithColumn(SessionIdColumn).AsGuid().NotNullable()
                .WithColumn(RowIntegrityColumn).AsCustom(Binary_Column_32_Bytes).NotNullable();

            // user role columns
            Create.Table(UserRoleTable)
                .WithCommonColumns()
                .WithColumn(UserIdColumn).AsInt32().NotNullable()
                .WithColumn(RoleIdColumn).AsInt32().NotNullable();

            // role index
            Create.Index("UQ__ROLE__0000000000001FBE").OnTable(RoleTable)
                .OnColumn(RecordId_Column).Ascending()
                .WithOptions().Unique();

            // user role indexes
            Create.Index("IX_UserRole_RoleId").OnTable(UserRoleTable)
                .OnColumn(RoleIdColumn).Ascending();

            Create.Index("IX_UserRole_UserId").OnTable(UserRoleTable)
                .OnColumn(UserIdColumn).Ascending();

            // The unique index on RecordId carries a fixed name, and anything dropping it later
            // must use this exact name.
            Create.Index("UQ__UserRole__0000000000001F9E").OnTable(UserRoleTable)
                .OnColumn(RecordId_Column).Ascending()
                .WithOptions().Unique();
        }

        /// <summary>
        /// Alter the Admin role records.
        /// </summary>
        protected override void AlterData()
        {
            // GetAdminRoleRecordId looks this row up by name when the task runs and throws if it
            // is missing.
            Insert.IntoTable(RoleTable).Row(new
                {
                    Name = AdministratorString,
                    Description = "The Company File Administrator.",
                    IsSystem = true
                });

            // Runs as a task because it must read record ids back through the processor.
            Task.Add(AssociateAdministratorRole);
        }

        /// <summary>
        /// Associates the administrator user with the administrator role and attributes existing journal transactions to it.
        /// <param name="processor">FluentMigrator IMigrationProcessor - exposing execution of SQL</param>
        /// </summary>
        static void AssociateAdministratorRole(IMigrationProcessor processor)
        {
            // Without a user named Administrator the method stops here. No role link or audit row
            // is written, and the journal audit columns stay null.
            var adminRecordId = GetAdministratorUserId(processor);

            if (!adminRecordId.HasValue)
            {
                return;
            }

            // Looked up only after a user is found, so a file without that user never reaches this
            // throwing lookup.
            var adminRoleRecordId = GetAdminRoleRecordId(processor);

            //insert new user role record
            InsertUserRoleRecord(processor, adminRecordId.Value, adminRoleRecordId);

            // One session id is shared by the audit row and by every journal transaction updated
            // below.
            var userSessionId = Guid.NewGuid();

            //create user audit record for attribution
            InsertUserAuditRecord(processor, adminRecordId.Value, userSessionId);

            //update attribution
            UpdateJournalTransactionAuditColumns(processor, adminRecordId.Value, userSessionId);
        }

        /// <summary>
        /// Update journal transaction audit columns
        /// </summary>
        /// <param name="processor">FluentMigrator per upgrade MigrationProcessor</param>
        /// <param name="adminUserId">the admin user record id</param>
        /// <param name="userSessionId">the userSessionId which links to user audit</param>
        static void UpdateJournalTransactionAuditColumns(IMigrationProcessor processor, int adminUserId, Guid userSessionId)
        {
            // The empty Where list updates every JournalTransaction row, attributing all existing
            // transactions to the administrator with a one-byte zero RowIntegrity.
            var updateDataExpression = new UpdateDataExpression
            {
                TableName = JournalTransactionTable,
                Set = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>(UserIdColumn, adminUserId),
                    new KeyValuePair<string, object>(SessionIdColumn, userSessionId),
                    new KeyValuePair<string, object>(AuditDateOccurredColumn, DateTime.UtcNow),
                    new KeyValuePair<string, object>(AuditOperationTypeColumn, 1),
                    new KeyValuePair<string, object>(RowIntegrityColumn, new byte[1])
                },
                Where = new List<KeyValuePair<string, object>>()
            };

            processor.Process(updateDataExpression);
        }

        /// <summary>
        /// Insert user audit record for attribution processing
        /// </summary>
        /// <param name="processor">FluentMigrator per upgrade MigrationProcessor</param>
        /// <param name="adminRecordId">the admin user record id</param>
        /// <param name="userSessionId">the userSessionId which links to user audit</param>
        static void InsertUserAuditRecord(IMigrationProcessor processor, int adminRecordId, Guid userSessionId)
        {
            // Reads DateTime.UtcNow separately from the journal update, so the two timestamps can
            // differ slightly.
            var newUserAudit = new
            {
                DateOccurred = DateTime.UtcNow,
                UserId = adminRecordId,
                UserName = AdministratorString,
                EventType = 0,
                SessionId = userSessionId,
                RowIntegrity = new byte[1]
            };

            // The builder only produces the expression, and the processor runs it at once.
            var insertDataExpression = new InsertDataExpressionBuilder()
                .IntoTable(UserAuditTable)
                .Row(newUserAudit).Expression;

            processor.Process(insertDataExpression);
        }

        /// <summary>
        /// Insert user role record, tying the Administrator User record to the Role record
        /// </summary>
        /// <param name="processor">FluentMigrator per upgrade MigrationProcessor</param>
        /// <param name="adminRecordId">the admin user record id</param>
        /// <param name="adminRoleRecordId">the admin role record id</param>
        static void InsertUserRoleRecord(IMigrationProcessor processor, int adminRecordId, int adminRoleRecordId)
        {
            var insertDataExpression = new InsertDataExpressionBuilder()
                .IntoTable(UserRoleTable)
                .Row(new {UserId = adminRecordId, RoleId = adminRoleRecordId })
                .Expression;

            processor.Process(insertDataExpression);
        }

        /// <summary>
        /// Get the admin role id
        /// </summary>
        /// <param name="processor">FluentMigrator per upgrade MigrationProcessor</param>
        /// <returns>the role id as a <see cref="int"/>.</returns>
        static int GetAdminRoleRecordId(IMigrationProcessor processor)
        {
            var sqlStatement = new SelectDataExpressionBuilder()
                .Column(RecordId_Column)
                .From(RoleTable)
                .Where(new { Name = AdministratorString });

            var data = processor.Process(sqlStatement);

            // First() throws if no role named Administrator exists. RecordId is read dynamically
            // from the returned row.
            return data.First().RecordId;
        }

        /// <summary>
        /// Get the admin user id
        /// </summary>
        /// <param name="processor">FluentMigrator per upgrade MigrationProcessor</param>
        /// <returns>the user id as a <see cref="int? (nullable)"/>.</returns>
        static int? GetAdministratorUserId(IMigrationProcessor processor)
        {
            var sqlStatement = new SelectDataExpressionBuilder()
                .Column(RecordId_Column)
                .From(UserTable)
                .Where(new {Username = AdministratorString});

            // FirstOrDefault gives null when no user matches, and the null-conditional then
            // returns null. With several matches, the first row returned is used.
            dynamic result = processor.Process(sqlStatement).FirstOrDefault();

            return result?.RecordId;
        }

        /// <summary>
        /// Apply constraints.
        /// </summary>
        protected override void ApplyConstraints()
        {
            //foreign keys
            Create.ForeignKey("FK_JournalTransaction_JournalTransaction").FromTable(JournalTransactionTable).ForeignColumn(GroupIdColumn).ToTable(JournalTransactionTable).PrimaryColumn(RecordId_Column);
            // The user keys need every non-null UserId in JournalTransaction to be a real user,
            // and the update in AlterData sets them to the administrator's id. The not-null change
            // below needs all five audit columns filled in every row, while GroupId stays
            // nullable.
            Create.ForeignKey("FK_JournalTransaction_User").FromTable(JournalTransactionTable).ForeignColumn(UserIdColumn).ToTable(UserTable).PrimaryColumn(RecordId_Column);
            Create.ForeignKey("Fk_UserAudit_User").FromTable(UserAuditTable).ForeignColumn(UserIdColumn).ToTable(UserTable).PrimaryColumn(RecordId_Column);
            Create.ForeignKey("FK_UserRole_Role").FromTable(UserRoleTable).ForeignColumn(RoleIdColumn).ToTable(RoleTable).PrimaryColumn(RecordId_Column);
            Create.ForeignKey("FK_UserRole_User").FromTable(UserRoleTable).ForeignColumn(UserIdColumn).ToTable(UserTable).PrimaryColumn(RecordId_Column);
            
            //not null columns
            Alter.Table(JournalTransactionTable)
                .AlterColumn(UserIdColumn).AsInt32().NotNullable()
                .AlterColumn(SessionIdColumn).AsGuid().NotNullable()
                .AlterColumn(AuditDateOccurredColumn).AsDateTime().NotNullable()
                .AlterColumn(AuditOperationTypeColumn).AsInt32().NotNullable()
                .AlterColumn(RowIntegrityColumn).AsCustom(Binary_Column_32_Bytes).NotNullable();
        }

        /// <summary>
        /// Drop obsolete schema.
        /// </summary>
        protected override void DropObsoleteSchema()
        {
            // UserProfile is dropped unconditionally, so it must exist. TaxInformation is dropped
            // only when present.
            Delete.Table(UserProfileTable);

            if (Schema.Table(TaxInfoTable).Exists())
            {
                Delete.Table(TaxInfoTable);
            }
        }
    }
}
