using System;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Utilities;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades
{
    /// <summary>
    /// A base class for version upgrades.
    /// 
    /// <h2>Extending VersionUpgrade</h2>
    /// How to use:
    ///   - Copy and paste another existing upgrade .cs file, and rename all
    ///     occurances of "V275Upgrade" with the new upgrade version class name
    ///     (without the .cs file extension), i.e. "VXXXUpgrade"
    ///   - Rename the MigrationAttribute class name minus the "V", i.e. "XXX"
    ///     {[Migration(XXX)]}
    ///   - Each upgrade overrides the AlterData() method and gets the Database
    ///     connection to execute the SQL queries
    /// 
    /// Important Reminders:
    ///  - This is a typical Facade Pattern, thus only perform  
    ///            1 databse context per upgrade method.
    ///            i.e. 1 Alter call per method
    /// 
    /// To learn more about the FluentMigrator DB upgrade system, the website is a 
    /// good reference:
    /// https://github.com/amigocloud/FluentMigrator/wiki
    /// 
    /// </summary>
    public abstract class VersionUpgrade : Migration
    {
        //
        // Protected Constants

        protected const string RecordId_Column = "RecordID";
        protected const string ChangeCtr_Column = "ChangeCtr";
        protected const string Binary_Column_32_Bytes = "Binary(32)";
        protected const string Binary_Column_16_Bytes = "Binary(16)";
        protected const Int32 Default_String_Size = 255;
        protected const Int32 Default_Memo_Size = 4000;

        //
        // Protected Methods

        protected abstract void AddNewSchema();
        protected abstract void AlterData();
        protected abstract void ApplyConstraints();
        protected abstract void DropObsoleteSchema();

        //
        // Protected Interface

        protected Boolean IsSqlCe
        {
            // SQL CE and SQL Server need different SQL for some steps. This compares the running
            // processor name with the name for SqlCe, ignoring case.
            get { return String.Equals(RunnerContextBuilder.GetProcessorType(DbProvider.SqlCe), this.Database, StringComparison.InvariantCultureIgnoreCase); }
        }
        
        //
        // Public Interface

        public override void Up()
        {
            // The order matters. New columns exist before AlterData writes to them, constraints go
            // on after the data has been fixed, and obsolete schema is dropped last so AlterData
            // can still read it.
            this.AddNewSchema();
            this.AlterData();
            this.ApplyConstraints();
            this.DropObsoleteSchema();
        }

        public override void Down()
        {
            // Upgrades only go forward. Any rollback request throws NotSupportedException.
            throw new NotSupportedException();
        }

        //
        // Protected Utility Methods

        protected FluentMigrator.Builders.Create.Index.ICreateIndexColumnOptionsSyntax AddIndex(String tableName, String columnName)
        {
            // Index name is IX_{table}_{column}, e.g. AddIndex("Item", "Code") gives IX_Item_Code.
            // The column options are returned so callers can chain Ascending or Unique.
            return this.Create
                        .Index(string.Format("IX_{0}_{1}", tableName, columnName))
                        .OnTable(tableName)
                        .OnColumn(columnName);

        }

        protected void AddUidColumnToTable(String tableName)
        {
            this.Alter
                .Table(tableName)
                .AddColumn("UID")
                .AsGuid()
                .NotNullable()
                .WithDefaultValue(SystemMethods.NewGuid);

            //Default values only apply when running off a brand new database.
            //Databases created using earlier upgrades (below v0276) will
            //not have this default value. So we need to update that table
            //manually.
            this.Execute.Sql(String.Format("ALTER TABLE [{0}] ALTER COLUMN [{1}] uniqueidentifier NULL", tableName.Replace("]", "]]"), "UID"));

            // Unique index named UQ_{table}_UID, e.g. UQ_Item_UID. Each row needs a distinct UID.
            this.Create
                    .Index(String.Format("UQ_{0}_{1}", tableName, "UID"))
                    .OnTable(tableName)
                    .OnColumn("UID").Ascending()
                    .WithOptions().Unique()
                    .NonClustered();
        }

        /// <summary>
        /// Only LastModified is added here.
        /// </summary>
        protected void AddTimestampColumnsToTable(String tableName)
        {
            this.AddTimeStampColumn(tableName, "LastModified");
        }

        private void AddTimeStampColumn(String tableName, String columnName)
        {
            this.Alter.Table(tableName)
                        .AddColumn(columnName)
                        .AsDateTime()
                        .NotNullable()
                        .WithDefaultValue(new DateTime(1970, 1, 1));

            // The default value only works if tables are created
            // from new. So we need to populate the existing columns.
            this.Execute.Sql(String.Format("UPDATE [{0}] SET [LastModified] = '{1}'", tableName.Replace("]", "]]"), DateTime.UtcNow.Date.ToString("s")));
            // This uses the same IX_{table}_{column} name as AddIndex, so calling AddIndex for the
            // same column would create a second index with a clashing name.
            this.Create
                    .Index(String.Format("IX_{0}_{1}", tableName, columnName))
                    .OnTable(tableName)
                    .OnColumn(columnName)
                    .Ascending()
                    .WithOptions()
                    .NonClustered();
        }
    }
}
