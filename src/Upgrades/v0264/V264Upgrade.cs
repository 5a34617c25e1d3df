/*
 * Adds a nullable, maximum-length Configuration column to FormTemplateSettings and fills it with a
 * JSON copy of each row's separate layout settings. The data task reads the whole table through
 * the migration processor and builds a Configuration object from each row. It then writes the
 * object back with one UPDATE per row, keyed on RecordID. The obsolete-schema step drops the
 * FormTemplateSettings-to-CompanyImage foreign key, while the image id itself is carried into the
 * JSON as CompanyImageId.
 */
using System;
using System.Data;
using FluentMigrator;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0264
{
    [Migration(264)]
    public class V264Upgrade : VersionUpgrade
    {
        public const string FormTemplateSettingsTable = "FormTemplateSettings";
        public const string BusinessDetailsOptionsColumn = "BusinessDetailsOptions";
        public const string HeaderBusinessStyleColumn = "HeaderBusinessStyle";
        public const string FeatureColourColumn = "FeatureColour";
        public const string HeaderTextColourColumn = "HeaderTextColour";
        public const string LogoPlacementLeftColumn = "LogoPlacementLeft";
        public const string LogoSizeColumn = "LogoSize";
        public const string UseAddressEnvelopePositionColumn = "UseAddressEnvelopePosition";
        public const string CompanyImageIdColumn = "CompanyImageId";
        public const string IDColumn = "RecordID";
        public const string ConfigurationColumn = "Configuration";

        protected override void AddNewSchema()
        {
            Alter.Table(FormTemplateSettingsTable)
                .AddColumn(ConfigurationColumn).AsString(int.MaxValue).Nullable();
        }

        protected override void AlterData()
        {
            // Registers the migration as a task that receives an IMigrationProcessor, which it
            // uses to both read and update rows.
            Task.Add(MigrateFromSettings2Configuration);
        }

        private void MigrateFromSettings2Configuration(IMigrationProcessor processor)
        {
            var result = processor.Read($"SELECT * FROM [{FormTemplateSettingsTable}]");
            // When the read returns no result table, nothing is written. An empty table yields
            // zero rows and also writes nothing.
            if (result.Tables.Count == 0) return;
            foreach (DataRow row in result.Tables[0].Rows)
            {
                // A DBNull image id becomes null instead of failing the int cast. Every other
                // column is cast or converted directly, so each must hold a non-null value of the
                // expected type.
                var companyImageId = !System.DBNull.Value.Equals(row[CompanyImageIdColumn]) ? (int?) row[CompanyImageIdColumn] :null;
                // BusinessDetailsOptions is split on commas, so "Name,Phone" becomes ["Name",
                // "Phone"], and an empty value becomes a one-element array holding "".
                var cfg = new Configuration
                {
                    BusinessDetailsOptions = row[BusinessDetailsOptionsColumn].ToString().Split(','),
                    HeaderBusinessStyle = row[HeaderBusinessStyleColumn].ToString(),
                    FeatureColour = row[FeatureColourColumn].ToString(),
                    HeaderTextColour = row[HeaderTextColourColumn].ToString(),
                    LogoPlacementLeft = (bool)row[LogoPlacementLeftColumn],
                    LogoSize = (int)row[LogoSizeColumn],
                    UseAddressEnvelopePosition = (bool)row[UseAddressEnvelopePositionColumn],
                    CompanyImageId = companyImageId
                };
                // Single quotes in the JSON are doubled to keep it inside the SQL string literal,
                // so O'Neil is written as O''Neil.
                var sql = $"UPDATE [{FormTemplateSettingsTable}] SET {ConfigurationColumn}='{JsonConvert.SerializeObject(cfg).Replace("'", "''")}' WHERE {IDColumn}={row["RecordID"]}";
                processor.ExecuteNonQuery(sql);
            }
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
            Delete.ForeignKey("FK_FormTemplateSettings_CompanyImage").OnTable(FormTemplateSettingsTable);
        }

        /// <summary>
        /// These property names become the JSON keys stored in Configuration, so renaming one
        /// changes the shape of the saved document.
        /// </summary>
        protected class Configuration
        {
            public string[] BusinessDetailsOptions { get; set; }
            public string FeatureColour { get; set; }
            public string HeaderBusinessStyle { get; set; }
            public string HeaderTextColour { get; set; }
            public bool LogoPlacementLeft { get; set; }
            public int LogoSize { get; set; }
            public bool UseAddressEnvelopePosition { get; set; }
            public int? CompanyImageId { get; set; }
        }
    }
}
