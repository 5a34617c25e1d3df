/*
 * Sets up per-company email and default-form settings. It adds a lifecycle GUID to business
 * events, plus an online-email flag and an optional default send-email profile reference to
 * company preferences. It also creates the default-form and send-email-profile tables with their
 * indexes. The data step seeds the default-form table with one row per form type, pairing each
 * enum value with a form name. The foreign key from preferences to profiles needs the column and
 * table created in AddNewSchema, so they must exist when ApplyConstraints runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FluentMigrator;
using FluentMigrator.Builders.Alter;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Index;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Builders.Delete;
using FluentMigrator.Expressions;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner.Extensions;
using Microsoft.CSharp.RuntimeBinder;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using Newtonsoft.Json.Linq;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0115
{
	[Migration(115)]
	public class V115Upgrade : VersionUpgrade
	{
		public const string BusinessEventTable = "BusinessEvent";
		public const string LifecycleUIDColumn = "LifecycleUID";
		public const string CompanyPreferencesTable = "CompanyPreferences";
		public const string IsOnlineEmailColumn = "IsOnlineEmail";
		public const string DefaultSendEmailProfileIdColumn = "DefaultSendEmailProfileId";
		public const string CompanyDefaultFormTable = "CompanyDefaultForm";
		public const string FormTypeColumn = "FormType";
		public const string FormNameColumn = "FormName";
		public const string CompanySendEmailProfileTable = "CompanySendEmailProfile";
		public const string FromNameColumn = "FromName";
		public const string ReplyToEmailColumn = "ReplyToEmail";
		public const string CCMeColumn = "CCMe";
		public const string CCToEmailColumn = "CCToEmail";
		public const string SendEmailOptionColumn = "SendEmailOption";

		/// <summary>
		/// This is the change-counter column indexed on both new tables. The column lists below
		/// don't add it, so the indexes need it to be present already.
		/// </summary>
		private const string DbColumnChgCtr = "ChangeCtr";

		/// <summary>
		/// Form types are stored as integers in the FormType column. The values run from 0 to 27
		/// without gaps, and each gets exactly one seeded row in InjectCompanyDefaultForm.
		/// </summary>
		private enum CompanyDefaultFormType
		{
			Cheques_Regular = 0,
			Cheques_Payable = 1,
			Cheques_Refund = 2,
			Cheques_Cheque = 3,
			Paycheques = 4,
			Invoices_Service = 5,
			Invoices_Item = 6,
			Invoices_Professional = 7,
			Invoices_TimeBilling = 8,
			Invoices_Service_PackingSlip = 9,
			Invoices_Item_PackingSlip = 10,
			Invoices_Professional_PackingSlip = 11,
			Invoices_Service_Label = 12,
			Invoices_Item_Label = 13,
			Invoices_Professional_Label = 14,
			Invoices_TimeBilling_Label = 15,
			MailingLabels_Card = 16,
			PaymentSummaries = 17,
			Payslips = 18,
			PurchaseOrders_Service = 19,
			PurchaseOrders_Item = 20,
			PurchaseOrders_Professional = 21,
			Receipts = 22,
			RemittanceAdvice_PayBills = 23,
			RemittanceAdvice_SpendMoney = 24,
			RemittanceAdvice_CreditRefunds = 25,
			Statements_Invoice = 26,
			Statements_Activity = 27,
		}

		protected override void AddNewSchema()
		{
			Alter.Table(BusinessEventTable).AddColumn(LifecycleUIDColumn).AsGuid().Nullable();

			// NotNullable with a default of false gives existing preference rows false for the
			// flag. The profile id column is nullable without a default, so existing rows hold
			// null.
			Alter.Table(CompanyPreferencesTable).AddColumn(IsOnlineEmailColumn).AsBoolean().NotNullable().WithDefaultValue(false)
			     .AddColumn(DefaultSendEmailProfileIdColumn).AsInt32().Nullable();

			// FormType defaults to 0, which is Cheques_Regular in the enum above, and FormName
			// defaults to an empty string.
			Create.Table(CompanyDefaultFormTable).WithCommonColumns()
					.WithColumn(FormTypeColumn).AsInt32().NotNullable().WithDefaultValue(0)
					.WithColumn(FormNameColumn).AsString(Default_String_Size).NotNullable().WithDefaultValue("");

			// Every text column is non-null with an empty-string default, and the flag and option
			// default to false and 0, so none of these columns needs a value on insert.
			Create.Table(CompanySendEmailProfileTable).WithCommonColumns()
					.WithColumn(FromNameColumn).AsString(Default_String_Size).NotNullable().WithDefaultValue("")
					.WithColumn(ReplyToEmailColumn).AsString(Default_String_Size).NotNullable().WithDefaultValue("")
					.WithColumn(CCMeColumn).AsBoolean().NotNullable().WithDefaultValue(false)
					.WithColumn(CCToEmailColumn).AsString(Default_String_Size).NotNullable().WithDefaultValue("")
					.WithColumn(SendEmailOptionColumn).AsInt32().NotNullable().WithDefaultValue(0);

			// The ChangeCtr indexes on both tables are descending, while the FormType index is
			// ascending.
			AddIndex(CompanySendEmailProfileTable, DbColumnChgCtr).Descending();
			AddIndex(CompanyDefaultFormTable, DbColumnChgCtr).Descending();
			AddIndex(CompanyDefaultFormTable, FormTypeColumn).Ascending();
		}

		protected override void AlterData()
		{
			// Reads at most one row from the version table and writes nothing; the seeding that
			// follows is the part that changes data.
			Execute.Sql("select top(1) * from DbVersionInfo");
			// Inserts into the table created in AddNewSchema, so it depends on that step having
			// run.
			InjectCompanyDefaultForm();
		}

		protected override void ApplyConstraints()
		{
			// Points each preference row's optional default profile at a profile record id. Rows
			// whose id is null satisfy the key, since the column is nullable.
			Create.ForeignKey("FK_CompanyPreferences_DefaultSendEmailProfile")
			      .FromTable(CompanyPreferencesTable)
			      .ForeignColumn(DefaultSendEmailProfileIdColumn)
			      .ToTable(CompanySendEmailProfileTable)
			      .PrimaryColumn(RecordId_Column);
		}

		protected override void DropObsoleteSchema()
		{
		}


		private void InjectCompanyDefaultForm()
		{
			// Keyed by the enum's integer value. Several form types share a name; for example, the
			// five cheque types, 0 to 4, all map to "Continuous Feed Cheque".
			var companyDefaultFormMapping = new Dictionary<int, string>
						{
							{(int) CompanyDefaultFormType.Cheques_Regular, "Continuous Feed Cheque"},
							{(int) CompanyDefaultFormType.Cheques_Payable, "Continuous Feed Cheque"},
							{(int) CompanyDefaultFormType.Cheques_Refund, "Continuous Feed Cheque"},
							{(int) CompanyDefaultFormType.Cheques_Cheque, "Continuous Feed Cheque"},
							{(int) CompanyDefaultFormType.Paycheques, "Continuous Feed Cheque"},
							{(int) CompanyDefaultFormType.Invoices_Service, "INCSIPLN-2009         Tax Inclusive Plain Paper Inv"},
							{(int) CompanyDefaultFormType.Invoices_Item, "INCIIPRE-2009         Tax Inclusive Pre-Printed Inv"},
							{(int) CompanyDefaultFormType.Invoices_Professional, "INCPIPLN-2009         Tax Inclusive Plain Paper Inv"},
							{(int) CompanyDefaultFormType.Invoices_TimeBilling, "INCTIPLN-2009         Tax Inclusive Plain Paper Inv"},
							{(int) CompanyDefaultFormType.Invoices_Service_PackingSlip, "INCPSSPL-2009         Tax Inclusive Plain Paper Pac"},
							{(int) CompanyDefaultFormType.Invoices_Item_PackingSlip, "INCPSIPL-2009         Tax Inclusive Plain Paper Pac"},
							{(int) CompanyDefaultFormType.Invoices_Professional_PackingSlip, "INCPSPPL-2009         Tax Inclusive Plain Paper Pac"},
							{(int) CompanyDefaultFormType.Invoices_Service_Label, "2 up Shipping Labels"},
							{(int) CompanyDefaultFormType.Invoices_Item_Label, "2 up Shipping Labels"},
							{(int) CompanyDefaultFormType.Invoices_Professional_Label, "2 up Shipping Labels"},
							{(int) CompanyDefaultFormType.Invoices_TimeBilling_Label, "2 up Shipping Labels"},
							{(int) CompanyDefaultFormType.MailingLabels_Card, "2 up Mailing Labels"},
							{(int) CompanyDefaultFormType.PaymentSummaries, "Payroll_PaymentSummaryEtp"},
							{(int) CompanyDefaultFormType.Payslips, "Payroll_PaySlipSummary"},
							{(int) CompanyDefaultFormType.PurchaseOrders_Service, "INCSPPLN-2009         Tax Inclusive Plain Paper P.O."},
							{(int) CompanyDefaultFormType.PurchaseOrders_Item, "INCIPPLN-2009         Tax Inclusive Plain Paper P.O."},
							{(int) CompanyDefaultFormType.PurchaseOrders_Professional, "INCPPPLN-2009         Tax Inclusive Plain Paper P.O."},
							{(int) CompanyDefaultFormType.Receipts, "Plain Paper Receipt"},
							{(int) CompanyDefaultFormType.RemittanceAdvice_PayBills, "Remittance Advice Pay Bills"},
							{(int) CompanyDefaultFormType.RemittanceAdvice_SpendMoney, "Remittance Advice Spend Money"},
							{(int) CompanyDefaultFormType.RemittanceAdvice_CreditRefunds, "Remittance Advice Credit Refunds"},
							{(int) CompanyDefaultFormType.Statements_Invoice, "MPS-INVSTAT-2009        VALNEVIK MPowered Statement"},
							{(int) CompanyDefaultFormType.Statements_Activity, "MPS-ACTSTAT-2009        VALNEVIK MPowered Statement"}
						};

			// Issues one INSERT per entry, 28 in all. Only FormType and FormName are given, so
			// every other column takes its default.
			foreach (var keyValue in companyDefaultFormMapping)
			{
				// The name is placed between single quotes as a literal, so any name added to the
				// mapping must not contain a quote character. For example, Receipts becomes INSERT
				// INTO [CompanyDefaultForm] (FormType,FormName) VALUES (22,'Plain Paper Receipt').
				var insertStatement = string.Format("INSERT INTO [{0}] ({1},{2}) VALUES ({3},'{4}')",
														CompanyDefaultFormTable, FormTypeColumn, FormNameColumn, keyValue.Key, keyValue.Value);

				Execute.Sql(insertStatement);
			}
		}
	}
}
