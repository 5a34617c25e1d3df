/*
 * Migration 186 adds bank-feed and company preference columns and a bank name column. It also
 * creates two tables: FormPaymentSettings, which is linked to BankingDetails, and
 * BankFeedImportInformation, which is linked to BankFeedEvent and User. FormTemplateSettings is
 * reshaped: default, editable and header style columns are added, CompanyImageId is replaced, and
 * three old layout columns are dropped. Tables and columns are created in AddNewSchema, while
 * every foreign key is added in ApplyConstraints. The CompanyImageId key is dropped in AlterData
 * and recreated under the same name in ApplyConstraints, so those two stages depend on each other.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using System;
using System.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0186
{
    [Migration(186)]
    public class V186Upgrade : VersionUpgrade
    {
        public const string BankingDetailsTable = "BankingDetails";
        public const string BankNameColumn = "BankName";

        public const string FormPaymentSettingsTable = "FormPaymentSettings";
        public const string EnableDirectDepositColumn = "EnableDirectDeposit";
        public const string EnableMailColumn = "EnableMail";
        public const string BankingDetailsIdColumn = "BankingDetailsId";
        /// <summary>
        /// This index covers the change counter column of the new FormPaymentSettings table.
        /// </summary>
        public const string IX_FormPaymentSettings_ChangeCtr = "IX_FormPaymentSettings_ChangeCtr";
        public const string FormPaymentSettingsBankingDetailsForeignKey= "FK_FormPaymentSettings_BankingDetails";

        public const string BankFeedJournalLineTable = "BankFeedJournalLine";
        public const string MatchingTypeColumn = "MatchingType";

        public const string CompanyPreferencesTable = "CompanyPreferences";
        public const string AutoAllocateBankFeedInvoiceBillColumn = "AutoAllocateBankFeedInvoiceBill";

        /// <summary>
        /// DefaultLayout is a column added to CompanyPreferences, not to a table of its own.
        /// </summary>
        public const string DefaultLayoutColumn = "DefaultLayout";

        public const string BankFeedImportInformationTable = "BankFeedImportInformation";
        public const string BankFeedEventTable = "BankFeedEvent";
        public const string UserTable = "User";
        public const string BankFeedEventIdColumn = "BankFeedEventId";
        public const string FileNameColumn = "FileName";
        public const string UserIdColumn = "UserId";
        public const string FirstTransactionDateColumn = "FirstTransactionDate";
        public const string LastTransactionDateColumn = "LastTransactionDate";
        public const string ImportedDateColumn = "ImportedDate";
        public const string BankFeedImportInformationBankFeedEventForeignKey = "FK_BankFeedImportInformation_BankFeedEvent";
        public const string BankFeedImportInformationUserForeignKey = "FK_BankFeedImportInformation_User";

        /// <summary>
        /// These are FormTemplateSettings columns: LayoutType, SetAsDefault and UseCustomHeader are
        /// dropped, while IsDefault, IsEditable and HeaderBusinessStyle are added.
        /// </summary>
        public const string LayoutTypeColumn = "LayoutType";
        public const string SetAsDefaultColumn = "SetAsDefault";
        public const string IsDefaultColumn = "IsDefault";
        public const string IsEditableColumn = "IsEditable";
        public const string UseCustomHeaderColumn = "UseCustomHeader";
        public const string HeaderBusinessStyleColumn = "HeaderBusinessStyle";

        public const string FormTemplateSettingsTable = "FormTemplateSettings";
        public const string CompanyImageIdColumn = "CompanyImageId";
        /// <summary>
        /// The same constraint name is deleted in AlterData and created again in ApplyConstraints,
        /// so both stages must keep using this constant.
        /// </summary>
        public const string FormTemplateSettingsCompanyImageForeignKey = "FK_FormTemplateSettings_CompanyImage";
        public const string CompanyImagesTable = "CompanyImages";

        /// <summary>
        /// Each NOT NULL column added to an existing table carries a default, MatchingType 0 and
        /// the booleans false. Without it, the ALTER would fail on tables that already hold rows.
        /// </summary>
        protected override void AddNewSchema ()
        {
            //S105 - add matching type to allow UI to setup bank feeds to automatically match or not
            Alter.Table(BankFeedJournalLineTable).AddColumn(MatchingTypeColumn).AsInt32().NotNullable().WithDefaultValue(0);
            
            //S102 - allow AUTO to match SPLIT feeds with contacts
            Alter.Table(CompanyPreferencesTable).AddColumn(AutoAllocateBankFeedInvoiceBillColumn).AsBoolean().NotNullable().WithDefaultValue(false);

            //S107 - CompanyPreferences - Allow the company to configure the default layout type for their header.
            Alter.Table(CompanyPreferencesTable).AddColumn(DefaultLayoutColumn).AsString(Default_String_Size).WithDefaultValue("Items and Services").Nullable();

            //S110 - payment details changed on the banking details instead
            Alter.Table(BankingDetailsTable).AddColumn(BankNameColumn).AsString(Default_String_Size).Nullable();

            // The ChangeCtr index below is built on ChangeCtr_Column, which this table gets only
            // through WithCommonColumns. Both flags default to 0, meaning false. BankingDetailsId
            // is required but gets its foreign key only in ApplyConstraints.
            Create.Table(FormPaymentSettingsTable)
                    .WithCommonColumns()
            .WithColumn(EnableDirectDepositColumn).AsBoolean().WithDefaultValue(0).NotNullable()
            .WithColumn(EnableMailColumn).AsBoolean().WithDefaultValue(0).NotNullable()
            .WithColumn(BankingDetailsIdColumn).AsInt32().NotNullable();

            // The index is descending on the change counter, so the highest counter values come
            // first in index order.
            Create.Index(IX_FormPaymentSettings_ChangeCtr).OnTable(FormPaymentSettingsTable).OnColumn(ChangeCtr_Column).Descending();

            //S106 - keep log of all the bank feeds that were imported
            Create.Table(BankFeedImportInformationTable)
                    .WithCommonColumns()
                .WithColumn(BankFeedEventIdColumn).AsInt32().NotNullable()
                .WithColumn(FileNameColumn).AsString(Default_String_Size).NotNullable()
                .WithColumn(UserIdColumn).AsInt32().NotNullable()
                .WithColumn(FirstTransactionDateColumn).AsDateTime().NotNullable()
                .WithColumn(LastTransactionDateColumn).AsDateTime().NotNullable()
                .WithColumn(ImportedDateColumn).AsDateTime().NotNullable()
                ;

            // BankFeedEventId is indexed for lookups by event. UserId gets a foreign key in
            // ApplyConstraints but no index here.
            Create.Index("IX_BankFeedImportInformation_BankFeedEventId").OnTable(BankFeedImportInformationTable).OnColumn(BankFeedEventIdColumn).Ascending();

            //S107 - Add columns for default so we can flag specific layout types as default
            Alter.Table(FormTemplateSettingsTable).AddColumn(IsDefaultColumn).AsBoolean().WithDefaultValue(false).NotNullable();
            Alter.Table(FormTemplateSettingsTable).AddColumn(HeaderBusinessStyleColumn).AsString(Default_String_Size).WithDefaultValue("").Nullable();
            Alter.Table(FormTemplateSettingsTable).AddColumn(IsEditableColumn).AsBoolean().WithDefaultValue(false).NotNullable(); // allow edits

        }

        /// <summary>
        /// The foreign key is deleted before its column because a column still referenced by a
        /// constraint cannot be dropped.
        /// </summary>
        protected override void AlterData ()
        {
            //S107 - need to use one to many with correct cross referencing
            Delete.ForeignKey(FormTemplateSettingsCompanyImageForeignKey).OnTable(FormTemplateSettingsTable);
            Delete.Column(CompanyImageIdColumn).FromTable(FormTemplateSettingsTable);

            // The column is added back as a nullable int, so every existing row loses its previous
            // image link and holds NULL. ApplyConstraints then points this column at
            // CompanyImages.
            Alter.Table(FormTemplateSettingsTable).AddColumn(CompanyImageIdColumn).AsInt32().Nullable();
        }

        /// <summary>
        /// Every foreign key targets RecordId_Column of the referenced table, and each relies on
        /// its column having been created in an earlier stage of this class.
        /// </summary>
        protected override void ApplyConstraints ()
        {
            // BankingDetailsId is also NOT NULL, so each FormPaymentSettings row must name an
            // existing BankingDetails row.
            Create.ForeignKey(FormPaymentSettingsBankingDetailsForeignKey)
                .FromTable(FormPaymentSettingsTable).ForeignColumn(BankingDetailsIdColumn)
                .ToTable(BankingDetailsTable).PrimaryColumn(RecordId_Column);

            // Each import record must reference an existing BankFeedEvent row through
            // BankFeedEventId.
            Create.ForeignKey(BankFeedImportInformationBankFeedEventForeignKey)
                .FromTable(BankFeedImportInformationTable).ForeignColumn(BankFeedEventIdColumn)
                .ToTable(BankFeedEventTable).PrimaryColumn(RecordId_Column);

            // Each import record must reference an existing User row through UserId.
            Create.ForeignKey(BankFeedImportInformationUserForeignKey)
                .FromTable(BankFeedImportInformationTable).ForeignColumn(UserIdColumn)
                .ToTable(UserTable).PrimaryColumn(RecordId_Column);

            //S107
            Create.ForeignKey(FormTemplateSettingsCompanyImageForeignKey)
                .FromTable(FormTemplateSettingsTable).ForeignColumn(CompanyImageIdColumn)
                .ToTable(CompanyImagesTable).PrimaryColumn(RecordId_Column);
        }

        /// <summary>
        /// None of these columns' values are copied into the new IsDefault, IsEditable or
        /// HeaderBusinessStyle columns, so whatever they held is discarded.
        /// </summary>
        protected override void DropObsoleteSchema ()
        {
            //S107
            Delete.Column(LayoutTypeColumn).FromTable(FormTemplateSettingsTable);
            Delete.Column(SetAsDefaultColumn).FromTable(FormTemplateSettingsTable);
            Delete.Column(UseCustomHeaderColumn).FromTable(FormTemplateSettingsTable);
        }
    }
}
