/*
 * Upgrades the database to migration version 181 by adding company detail columns, an ARL forms
 * exclusion flag and two new tables. CompanyImages holds binary images with a type and a default
 * flag, and FormTemplateSettings holds layout, colour and logo options for form templates.
 * AddNewSchema creates the columns and tables, ApplyConstraints links
 * FormTemplateSettings.CompanyImageId to the RecordId_Column of CompanyImages, and AlterData and
 * DropObsoleteSchema do nothing. The builder chains, not the trailing comments on the constants,
 * decide the actual types, lengths and defaults.
 */
using System;
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using VALNEVIK.Huxley.DataUpgrader.Upgrades;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0181
{
    /// <summary>
    /// Version 181 sits after V180Upgrade, and FluentMigrator uses the number to decide whether
    /// this migration still has to run.
    /// </summary>
    [Migration(181)]
    public class V181Upgrade : VersionUpgrade
    {
        public const string CompanyInfoTable = "CompanyInfo";
        public const string TradingNameColumn = "TradingName"; // string(256) Nullable
        public const string WebsiteColumn = "Website"; // string(2000) Nullable
        public const string ClientCodeColumn = "ClientCode"; // string(256) Nullable

        public const string CompanySettingsTable = "CompanySettings";
        public const string ExcludeARLFormsColumn = "ExcludeARLForms"; // bool NotNullable default 0

        public const string CompanyImagesTable = "CompanyImages";
        public const string TypeColumn = "Type"; // string(255) Nullable
        public const string IsDefaultColumn = "IsDefault"; // bool NotNullable default 0
        public const string ImageColumn = "Image"; // image Nullable

        public const string FormTemplateSettingsTable = "FormTemplateSettings";
        public const string BusinessDetailsOptionsColumn = "BusinessDetailsOptions"; // string(2000) Nullable default ""
        public const string FeatureColourColumn = "FeatureColour"; // string(255) Nullable default ""
        public const string HeaderTextColourColumn = "HeaderTextColour"; // string(255) Nullable default ""
        public const string LayoutTypeColumn = "LayoutType"; // string(255) Nullable default ""
        public const string LogoPlacementLeftColumn = "LogoPlacementLeft"; // bool NotNullable default 0
        public const string LogoSizeColumn = "LogoSize"; // int NotNullable default 0
        public const string SetAsDefaultColumn = "SetAsDefault"; // bool NotNullable default 0
        public const string TemplateNameColumn = "TemplateName"; // string(255) Nullable default ""
        public const string ThemeColumn = "Theme"; // string(255) Nullable default ""
        public const string UseAddressEnvelopePositionColumn = "UseAddressEnvelopePosition"; // bool NotNullable default 0
        public const string UseCustomHeaderColumn = "UseCustomHeader"; // bool NotNullable default 0
        public const string CompanyImageIdColumn = "CompanyImageId"; // int Nullable default 0

        /// <summary>
        /// The constraint gets this fixed name instead of one generated by the database.
        /// </summary>
        public const string FormTemplateSettingsCompanyImageForeignKey = "FK_FormTemplateSettings_CompanyImage";

        /// <summary>
        /// Every new boolean column is NotNullable with a false or 0 default, and every new string
        /// column is nullable with an empty-string default, so inserts can leave them out.
        /// TradingName, Website and ClientCode also get that empty-string default, although their
        /// trailing comments list only length and nullability. ExcludeARLForms is added as NOT NULL
        /// to a table that may already hold rows, so its false default is what gives those rows a
        /// value. Type and most FormTemplateSettings strings take their length from
        /// Default_String_Size rather than a literal.
        /// </summary>
        protected override void AddNewSchema()
        {
            // CompanyInfo: trading name, website, client code
            Alter.Table(CompanyInfoTable)
                .AddColumn(TradingNameColumn).AsString(256).WithDefaultValue("").Nullable()
                .AddColumn(WebsiteColumn).AsString(2000).WithDefaultValue("").Nullable()
                .AddColumn(ClientCodeColumn).AsString(256).WithDefaultValue("").Nullable();

            // CompanySettings: exclude ARL forms
            Alter.Table(CompanySettingsTable)
                .AddColumn(ExcludeARLFormsColumn).AsBoolean().WithDefaultValue(false).NotNullable();

            // CompanyImages
            Create.Table(CompanyImagesTable)
                .WithCommonColumns()
                .WithColumn(TypeColumn).AsString(Default_String_Size).WithDefaultValue("").Nullable()
                .WithColumn(IsDefaultColumn).AsBoolean().WithDefaultValue(0).NotNullable()
                .WithColumn(ImageColumn).AsCustom("image").Nullable();

            // FormTemplateSettings
            Create.Table(FormTemplateSettingsTable)
                .WithCommonColumns()
                .WithColumn(BusinessDetailsOptionsColumn).AsString(2000).WithDefaultValue("").Nullable()
                .WithColumn(FeatureColourColumn).AsString(Default_String_Size).WithDefaultValue("").Nullable()
                .WithColumn(HeaderTextColourColumn).AsString(Default_String_Size).WithDefaultValue("").Nullable()
                .WithColumn(LayoutTypeColumn).AsString(Default_String_Size).WithDefaultValue("").Nullable()
                .WithColumn(LogoPlacementLeftColumn).AsBoolean().WithDefaultValue(false).NotNullable()
                .WithColumn(LogoSizeColumn).AsInt32().WithDefaultValue(0).NotNullable()
                .WithColumn(SetAsDefaultColumn).AsBoolean().WithDefaultValue(false).NotNullable()
                .WithColumn(TemplateNameColumn).AsString(Default_String_Size).WithDefaultValue("").Nullable()
                .WithColumn(ThemeColumn).AsString(Default_String_Size).WithDefaultValue("").Nullable()
                .WithColumn(UseAddressEnvelopePositionColumn).AsBoolean().WithDefaultValue(false).NotNullable()
                .WithColumn(UseCustomHeaderColumn).AsBoolean().WithDefaultValue(false).NotNullable()
                .WithColumn(CompanyImageIdColumn).AsInt32().WithDefaultValue(0).Nullable();
        }

        /// <summary>
        /// Both new tables start empty and the added columns take their defaults, so no rows have
        /// to be written for this version.
        /// </summary>
        protected override void AlterData()
        {
            // No data alterations required for v181
        }

        /// <summary>
        /// This needs both tables from AddNewSchema to exist already. CompanyImageId is nullable,
        /// so a template with NULL there has no image, while any non-null value must match a
        /// CompanyImages record.
        /// </summary>
        protected override void ApplyConstraints()
        {
            // FormTemplateSettings -> CompanyImages (optional image association)
            Create.ForeignKey(FormTemplateSettingsCompanyImageForeignKey)
                .FromTable(FormTemplateSettingsTable).ForeignColumn(CompanyImageIdColumn)
                .ToTable(CompanyImagesTable).PrimaryColumn(RecordId_Column);
        }

        protected override void DropObsoleteSchema()
        {
            // No schema drops required for v181
        }
    }
}
