/*
 * Creates three tables for draft entities as a FluentMigrator migration: a DraftEntity header
 * table, a DraftEntityLine table whose rows point at a parent draft, and a DraftEntityProperty
 * table of named, typed values attached to a draft. AddNewSchema builds the tables and their
 * indexes. ApplyConstraints then adds foreign keys from these tables to existing tables and back
 * to DraftEntity, so it can only succeed after AddNewSchema has run. Table and column names come
 * from shared constants, so both steps always name the same objects. AlterData and
 * DropObsoleteSchema leave existing data and older schema untouched.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0286
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending version order and records each applied
    /// number. Changing 286 would let an already upgraded database run these steps again, or run
    /// them in a different order relative to neighbouring versions.
    /// </summary>
    [Migration(286)]
    public class V286Upgrade : VersionUpgrade
    {
        /// <summary>
        /// The table name constants feed both the create steps and the foreign key targets. The
        /// self-referencing keys from the line and property tables therefore stay consistent with
        /// the created table if a name changes here.
        /// </summary>
        public const string DraftEntityTableName = "DraftEntity";
        public const string DraftEntityLineTableName = "DraftEntityLine";
        public const string DraftEntityPropertyTableName = "DraftEntityProperty";

        public const string IX_DraftEntity_CategoryId = "IX_DraftEntity_CategoryId";

        public const string IX_EventProperty_Name_ValueInt_Type = "IX_EventProperty_Name_ValueInt_Type";

        /// <summary>
        /// Several of these names are shared by more than one table: Type appears in all three, and
        /// AccountId and Description in both DraftEntity and DraftEntityLine. Editing one constant
        /// renames the column in every table that uses it.
        /// </summary>
        public const string UidColumnName = "UID";
        public const string CategoryIdColumnName = "CategoryId";
        public const string AccountIdColumnName = "AccountId";
        public const string TypeColumnName = "Type";
        public const string CardIdColumnName = "CardId";
        public const string ForeignCurrencyIdColumnName = "ForeignCurrencyId";
        public const string ShippingMethodIdColumnName = "ShippingMethodId";
        public const string TermsIdColumnName = "TermsId";
        public const string FinalisedEntityIdColumnName = "FinalisedEntityId";
        public const string DescriptionColumnName = "Description";
        public const string ReferenceForCardColumnName = "ReferenceForCard";

        public const string CachedAmountColumnName = "CachedAmount";
        public const string CachedAmountForeignColumnName = "CachedAmountForeign";
        public const string CachedTaxAmountColumnName = "CachedTaxAmount";
        public const string CachedTaxAmountForeignColumnName = "CachedTaxAmountForeign";

        public const string DateOccurredColumnName = "DateOccurred";
        public const string MemoColumnName = "Memo";
        public const string CommentColumnName = "Comment";
        public const string JobIdColumnName = "JobId";
        public const string ItemIdColumnName = "ItemId";
        public const string LocationIdColumnName = "LocationId";
        public const string TaxCodeIdColumnName = "TaxCodeId";
        public const string ParentDraftEntityIdColumnName = "ParentDraftEntityId";

        public const string UnitAmountColumnName = "UnitAmount";
        public const string AmountColumnName = "Amount";
        public const string AmountForeignColumnName = "AmountForeign";

        public const string DraftEntityIdColumnName = "DraftEntityId";
        public const string NameColumnName = "Name";

        public const string AddressColumnName = "Address";
        public const string DraftStateColumnName = "DraftState";
        public const string OnlinePaymentMethodColumnName = "OnlinePaymentMethod";
        public const string TaxablePaymentsReportingColumnName = "TaxablePaymentsReportingColumnName";

        public const string IsCreditColumnName = "IsCredit";
        public const string IsReimbursedColumnName = "IsReimbursed";
        public const string LineNumberColumnName = "LineNumber";
        public const string PercentDiscountColumnName = "PercentDiscount";
        public const string UnitAmountForeignColumnName = "UnitAmountForeign";
        public const string UnitAmountInclusiveColumnName = "UnitAmountInclusive";
        public const string UnitAmountInclusiveForeignColumnName = "UnitAmountInclusiveForeign";
        public const string UnitCountColumnName = "UnitCount";
        public const string UnitOfMeasureColumnName = "UnitOfMeasure";

        public const string ValueLongColumnName = "ValueLong";
        public const string ValueBoolColumnName = "ValueBool";
        public const string ValueDateTimeColumnName = "ValueDateTime";
        public const string ValueFloatColumnName = "ValueFloat";
        public const string ValueIntColumnName = "ValueInt";
        public const string ValueStringColumnName = "ValueString";

        /// <summary>
        /// Each table is created before any index on it. The index builders reference
        /// ChangeCtr_Column and RecordId_Column, which are not in any explicit column list, so
        /// those columns must come from WithCommonColumns.
        /// </summary>
        protected override void AddNewSchema()
        {
            // Money columns use decimal(19, 6): 19 digits in total, 6 after the point, which
            // leaves 13 before it, so the largest value is 9999999999999.999999. DateOccurred
            // falls back to the server's current date and time when an insert omits it. DraftState
            // defaults to 0 and cannot be null. Type has no default and is not nullable, so every
            // insert must supply it.
            Create.Table(DraftEntityTableName)
                .WithCommonColumns()
                .WithColumn(UidColumnName).AsGuid().Nullable()
                .WithColumn(AccountIdColumnName).AsInt32().Nullable()
                .WithColumn(CardIdColumnName).AsInt32().Nullable()
                .WithColumn(CategoryIdColumnName).AsInt32().Nullable()
                .WithColumn(ForeignCurrencyIdColumnName).AsInt32().Nullable()
                .WithColumn(ShippingMethodIdColumnName).AsInt32().Nullable()
                .WithColumn(TermsIdColumnName).AsInt32().Nullable()
                .WithColumn(FinalisedEntityIdColumnName).AsInt32().Nullable()
                .WithColumn(AddressColumnName).AsString(Default_Memo_Size).Nullable()
                .WithColumn(CachedAmountColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(CachedAmountForeignColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(CachedTaxAmountColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(CachedTaxAmountForeignColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(CommentColumnName).AsString(2000).Nullable()
                .WithColumn(DateOccurredColumnName).AsDateTime().WithDefaultValue(SystemMethods.CurrentDateTime)
                .WithColumn(DescriptionColumnName).AsString(Default_String_Size).Nullable()
                .WithColumn(DraftStateColumnName).AsInt16().WithDefaultValue(0).NotNullable()
                .WithColumn(MemoColumnName).AsString(Default_String_Size).Nullable()
                .WithColumn(OnlinePaymentMethodColumnName).AsInt32().Nullable()
                .WithColumn(ReferenceForCardColumnName).AsString(Default_String_Size).Nullable()
                .WithColumn(TaxablePaymentsReportingColumnName).AsByte().Nullable()
                .WithColumn(TypeColumnName).AsInt32().NotNullable();

            // A lookup index on the foreign key column to Category. Its name is a public constant
            // rather than an inline literal like the other index names.
            Create.Index(IX_DraftEntity_CategoryId)
                .OnTable(DraftEntityTableName)
                .OnColumn(CategoryIdColumnName).Ascending();

            // UID is nullable but unique. On SQL Server a unique index treats NULLs as equal, so
            // only one row may leave UID empty there. Any second row without a UID would be
            // rejected.
            Create.Index("UQ_DraftEntity_UID")
                .OnTable(DraftEntityTableName)
                .OnColumn(UidColumnName).Ascending()
                .WithOptions()
                .Unique();

            // Descending on the change counter puts the highest counters first, so a scan for the
            // most recent changes starts at the head of the index. The same pattern is repeated
            // for the line and property tables.
            Create.Index("IX_DraftEntity_ChangeCtr")
                .OnTable(DraftEntityTableName)
                .OnColumn(ChangeCtr_Column).Descending();

            Create.Index("IX_DraftEntity_AccountId")
                .OnTable(DraftEntityTableName)
                .OnColumn(AccountIdColumnName).Ascending();

            // The key order is Type then CardId. It serves filters on Type alone or on Type with
            // CardId, but not on CardId alone.
            Create.Index("IX_DraftEntity_Type_CardID")
                .OnTable(DraftEntityTableName)
                .OnColumn(TypeColumnName).Ascending()
                .OnColumn(CardIdColumnName).Ascending();

            Create.Index("IX_DraftEntity_ForeignCurrencyId")
                .OnTable(DraftEntityTableName)
                .OnColumn(ForeignCurrencyIdColumnName).Ascending();

            Create.Index("IX_DraftEntity_ShippingMethodId")
                .OnTable(DraftEntityTableName)
                .OnColumn(ShippingMethodIdColumnName).Ascending();

            Create.Index("IX_DraftEntity_TermsId")
                .OnTable(DraftEntityTableName)
                .OnColumn(TermsIdColumnName).Ascending();

            Create.Index("IX_DraftEntity_FinalisedEntityId")
                .OnTable(DraftEntityTableName)
                .OnColumn(FinalisedEntityIdColumnName).Ascending();

            Create.Index("IX_DraftEntity_Description")
                .OnTable(DraftEntityTableName)
                .OnColumn(DescriptionColumnName).Ascending();

            // The included columns are stored in the index leaf rows. A query that seeks on Type,
            // CardId, ReferenceForCard and RecordID and reads only the cached amounts, ChangeCtr,
            // DateOccurred, Description or TermsId can be answered from the index without touching
            // the table.
            Create.Index("IX_DraftEntity_Type_CardId_ReferenceForCard_RecordID_WITH_INCLUDES")
                .OnTable(DraftEntityTableName)
                .OnColumn(TypeColumnName).Ascending()
                .OnColumn(CardIdColumnName).Ascending()
                .OnColumn(ReferenceForCardColumnName).Ascending()
                .OnColumn(RecordId_Column).Ascending()
                .Include(CachedAmountColumnName)
                .Include(CachedAmountForeignColumnName)
                .Include(CachedTaxAmountColumnName)
                .Include(CachedTaxAmountForeignColumnName)
                .Include(ChangeCtr_Column)
                .Include(DateOccurredColumnName)
                .Include(DescriptionColumnName)
                .Include(TermsIdColumnName)
                .WithOptions()
                .IfNotExists();

            // The key columns match the next index but in the opposite order. This one supports
            // range searches on DateOccurred alone, while the next supports a fixed Type combined
            // with a date range.
            Create.Index("IX_DraftEntity_DateOccurred_Type")
                .OnTable(DraftEntityTableName)
                .OnColumn(DateOccurredColumnName).Ascending()
                .OnColumn(TypeColumnName).Ascending()
                .Include(CardIdColumnName)
                .Include(DescriptionColumnName)
                .Include(MemoColumnName)
                .WithOptions()
                .IfNotExists().SqlAzureOnly();

            // This is the widest covering index on DraftEntity, carrying most display columns as
            // includes. Adding a column to this list enlarges every index row, and each write to
            // an included column also updates the index.
            Create.Index("IX_DraftEntity_Type_DateOccurred")
                .OnTable(DraftEntityTableName)
                .OnColumn(TypeColumnName).Ascending()
                .OnColumn(DateOccurredColumnName).Ascending()
                .Include(CardIdColumnName)
                .Include(CachedAmountColumnName)
                .Include(CachedTaxAmountColumnName)
                .Include(CachedAmountForeignColumnName)
                .Include(DescriptionColumnName)
                .Include(MemoColumnName)
                .Include(ReferenceForCardColumnName)
                .Include(ForeignCurrencyIdColumnName)
                .Include(CategoryIdColumnName)
                .Include(ShippingMethodIdColumnName)
                .Include(TermsIdColumnName)
                .Include(CommentColumnName);

            // Every line links to its draft through ParentDraftEntityId. That column is nullable,
            // so a line can exist without a parent. LineNumber and Type are required. IsReimbursed
            // defaults to 0, while IsCredit is a nullable byte. UnitOfMeasure holds at most five
            // characters, and longer values fail on insert.
            Create.Table(DraftEntityLineTableName)
                .WithCommonColumns()
                .WithColumn(AccountIdColumnName).AsInt32().Nullable()
                .WithColumn(ParentDraftEntityIdColumnName).AsInt32().Nullable()
                .WithColumn(ItemIdColumnName).AsInt32().Nullable()
                .WithColumn(JobIdColumnName).AsInt32().Nullable()
                .WithColumn(LocationIdColumnName).AsInt32().Nullable()
                .WithColumn(TaxCodeIdColumnName).AsInt32().Nullable()
                .WithColumn(AmountColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(AmountForeignColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(DescriptionColumnName).AsString(1000).Nullable()
                .WithColumn(IsCreditColumnName).AsByte().Nullable()
                .WithColumn(IsReimbursedColumnName).AsByte().NotNullable().WithDefaultValue(0)
                .WithColumn(LineNumberColumnName).AsInt32().NotNullable()
                .WithColumn(PercentDiscountColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(TypeColumnName).AsInt32().NotNullable()
                .WithColumn(UnitAmountColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(UnitAmountForeignColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(UnitAmountInclusiveColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(UnitAmountInclusiveForeignColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(UnitCountColumnName).AsDecimal(19, 6).Nullable()
                .WithColumn(UnitOfMeasureColumnName).AsString(5).Nullable();

            // There is one single-column index for each foreign key column that ApplyConstraints
            // adds to this table. ParentDraftEntityId is covered instead by the composite index
            // below, where it is the leading column.
            Create.Index("IX_DraftEntityLine_AccountId")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(AccountIdColumnName).Ascending();

            Create.Index("IX_DraftEntityLine_ChangeCtr")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(ChangeCtr_Column).Descending();

            Create.Index("IX_DraftEntityLine_ItemId")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(ItemIdColumnName).Ascending();

            Create.Index("IX_DraftEntityLine_JobId")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(JobIdColumnName).Ascending();

            Create.Index("IX_DraftEntityLine_LocationId")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(LocationIdColumnName).Ascending();

            Create.Index("IX_DraftEntityLine_TaxCodeId")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(TaxCodeIdColumnName).Ascending();

            // Leading with ParentDraftEntityId lets all lines of one draft be found with a single
            // seek. AccountId as the second key narrows that set further without a table lookup.
            Create.Index("IX_DraftEntityLine_ParentDraftEntityId_AccountId")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(ParentDraftEntityIdColumnName).Ascending()
                .OnColumn(AccountIdColumnName).Ascending();

            // The included columns let queries that filter lines by Type read parent, item, tax
            // code and amount values from the index alone.
            Create.Index("TX_DraftEntityLine_Type")
                .OnTable(DraftEntityLineTableName)
                .OnColumn(TypeColumnName).Ascending()
                .Include(ParentDraftEntityIdColumnName)
                .Include(ItemIdColumnName)
                .Include(TaxCodeIdColumnName)
                .Include(UnitAmountColumnName)
                .Include(AmountColumnName)
                .Include(AmountForeignColumnName);

            // Each property row holds one value in one of six typed columns: long, byte-based
            // bool, datetime, float, int or string. All value columns are nullable, so any
            // combination of them can be empty on a row.
            Create.Table(DraftEntityPropertyTableName)
                .WithCommonColumns()
                .WithColumn(DraftEntityIdColumnName).AsInt32().Nullable()
                .WithColumn(NameColumnName).AsString(Default_String_Size).Nullable()
                .WithColumn(TypeColumnName).AsInt32().NotNullable()
                .WithColumn(ValueLongColumnName).AsInt64().Nullable()
                .WithColumn(ValueBoolColumnName).AsByte().Nullable()
                .WithColumn(ValueDateTimeColumnName).AsDateTime().Nullable()
                .WithColumn(ValueFloatColumnName).AsFloat().Nullable()
                .WithColumn(ValueIntColumnName).AsInt32().Nullable()
                .WithColumn(ValueStringColumnName).AsString(Default_String_Size).Nullable();

            // Keyed on DraftEntityId then Name, this index finds a named property of a given draft
            // with one seek. It is not unique, so the same name may appear more than once for a
            // draft.
            Create.Index("IX_DraftEntityProperty_DraftEntityId_Name")
                .OnTable(DraftEntityPropertyTableName)
                .OnColumn(DraftEntityIdColumnName).Ascending()
                .OnColumn(NameColumnName).Ascending();

            Create.Index("IX_DraftEntityProperty_ChangeCtr")
                .OnTable(DraftEntityPropertyTableName)
                .OnColumn(ChangeCtr_Column).Descending();

            // The builder is kept in a variable so that the final column can be added differently
            // depending on the database engine before the options are applied.
            var ix = Create.Index(IX_EventProperty_Name_ValueInt_Type)
                .OnTable(DraftEntityPropertyTableName)
                .OnColumn(NameColumnName).Ascending()
                .OnColumn(ValueIntColumnName).Ascending()
                .OnColumn(TypeColumnName).Ascending();

            // SQL Server Compact has no included columns, so there DraftEntityId becomes a fourth
            // key column. Elsewhere it is only carried in the leaf rows, which keeps the key to
            // Name, ValueInt and Type.
            if (IsSqlCe)
            {
                ix.OnColumn(DraftEntityIdColumnName).Ascending();
            }
            else
            {
                ix.Include(DraftEntityIdColumnName);
            }

            // The options are set after the branch, so they apply whichever way DraftEntityId was
            // added.
            ix.WithOptions()
                .IfNotExists();

            Create.Index("TX_DraftEntityProperty_Type")
                .OnTable(DraftEntityPropertyTableName)
                .OnColumn(TypeColumnName).Ascending();
        }

        /// <summary>
        /// No existing rows are copied or converted, so all three tables start out empty after this
        /// migration.
        /// </summary>
        protected override void AlterData()
        {
            // Do nothing at present
        }

        /// <summary>
        /// Every target table (Account, Card, Category, Currency, ShippingMethod, Term,
        /// BusinessEvent, Item, Job, Location, TaxCode) must already exist with a RecordId_Column
        /// key. No delete rule is set, so the database default applies: deleting a referenced row
        /// fails while any draft, line or property still points at it. The foreign key columns are
        /// nullable, so a null value needs no matching row.
        /// </summary>
        protected override void ApplyConstraints()
        {
            Create.ForeignKey("FK_DraftEntity_Account")
                .FromTable(DraftEntityTableName)
                .ForeignColumn(AccountIdColumnName)
                .ToTable("Account")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntity_Card")
                .FromTable(DraftEntityTableName)
                .ForeignColumn(CardIdColumnName)
                .ToTable("Card")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntity_Category")
                .FromTable(DraftEntityTableName)
                .ForeignColumn(CategoryIdColumnName)
                .ToTable("Category")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntity_ForeignCurrency")
                .FromTable(DraftEntityTableName)
                .ForeignColumn(ForeignCurrencyIdColumnName)
                .ToTable("Currency")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntity_ShippingMethod")
                .FromTable(DraftEntityTableName)
                .ForeignColumn(ShippingMethodIdColumnName)
                .ToTable("ShippingMethod")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntity_Term")
                .FromTable(DraftEntityTableName)
                .ForeignColumn(TermsIdColumnName)
                .ToTable("Term")
                .PrimaryColumn(RecordId_Column);

            // FinalisedEntityId must match an existing BusinessEvent row whenever it is set. A
            // draft that has not been finalised keeps it null.
            Create.ForeignKey("FK_DraftEntity_BusinessEvent")
                .FromTable(DraftEntityTableName)
                .ForeignColumn(FinalisedEntityIdColumnName)
                .ToTable("BusinessEvent")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntityLine_Account")
                .FromTable(DraftEntityLineTableName)
                .ForeignColumn(AccountIdColumnName)
                .ToTable("Account")
                .PrimaryColumn(RecordId_Column);

            // This key ties lines to their parent draft. Under the default delete rule, a
            // DraftEntity cannot be deleted until its lines are deleted or re-parented.
            Create.ForeignKey("FK_DraftEntityLine_DraftEntity")
                .FromTable(DraftEntityLineTableName)
                .ForeignColumn(ParentDraftEntityIdColumnName)
                .ToTable(DraftEntityTableName)
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntityLine_Item")
                .FromTable(DraftEntityLineTableName)
                .ForeignColumn(ItemIdColumnName)
                .ToTable("Item")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntityLine_Job")
                .FromTable(DraftEntityLineTableName)
                .ForeignColumn(JobIdColumnName)
                .ToTable("Job")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntityLine_Location")
                .FromTable(DraftEntityLineTableName)
                .ForeignColumn(LocationIdColumnName)
                .ToTable("Location")
                .PrimaryColumn(RecordId_Column);

            Create.ForeignKey("FK_DraftEntityLine_TaxCode")
                .FromTable(DraftEntityLineTableName)
                .ForeignColumn(TaxCodeIdColumnName)
                .ToTable("TaxCode")
                .PrimaryColumn(RecordId_Column);

            // Properties reference their draft the same way lines do. A draft with properties can
            // only be deleted after those property rows are removed.
            Create.ForeignKey("FK_DraftEntityProperty_DraftEntity")
                .FromTable(DraftEntityPropertyTableName)
                .ForeignColumn(DraftEntityIdColumnName)
                .ToTable(DraftEntityTableName)
                .PrimaryColumn(RecordId_Column);
        }

        /// <summary>
        /// Nothing is removed, so any earlier schema stays in place alongside the three new tables.
        /// </summary>
        protected override void DropObsoleteSchema()
        {
            // Do nothing at present
        }
    }
}
