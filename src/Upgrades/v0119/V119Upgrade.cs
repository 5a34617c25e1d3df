/*
 * Extends the superannuation fund table with a fund type, bank and account numbers, an electronic
 * service address, a pay-super flag, a fund identifier and a fund address, all in one chained
 * alter. No data, constraint or drop work follows.
 */
using System;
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

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0119
{
	[Migration(119)]
	public class V119Upgrade : VersionUpgrade
	{
		public const string SuperannuationFundTable = "SuperannuationFund";
		public const string SuperFundType = "FundType";
		public const string BankNumber = "BankNumber";
		public const string AccountNumber = "AccountNumber";
		public const string ElectronicServiceAddress = "ElectronicServiceAddress";
		public const string IsPaySuperFund = "IsPaySuperFund";
		public const string SuperFundIdentifier = "SuperFundIdentifier";
		public const string FundAddress = "FundAddress";

		protected override void AddNewSchema()
		{
			// Only the fund type and pay-super flag are non-nullable. They default to 0 and false,
			// so existing rows can take values for them. The five string columns are nullable but
			// default to an empty string for rows inserted without them. The fund address uses the
			// memo size instead of the default string size.
			Alter.Table(SuperannuationFundTable)
			    .AddColumn(SuperFundType)
			    .AsInt32()
			    .NotNullable()
			    .WithDefaultValue(0)
			    .AddColumn(BankNumber)
			    .AsString(Default_String_Size)
			    .Nullable()
			    .WithDefaultValue("")
			    .AddColumn(AccountNumber)
			    .AsString(Default_String_Size)
			    .Nullable()
			    .WithDefaultValue("")
			    .AddColumn(ElectronicServiceAddress)
			    .AsString(Default_String_Size)
			    .Nullable()
			    .WithDefaultValue("")
			    .AddColumn(IsPaySuperFund)
			    .AsBoolean()
			    .NotNullable()
			    .WithDefaultValue(false)
			    .AddColumn(SuperFundIdentifier)
			    .AsString(Default_String_Size)
			    .Nullable()
			    .WithDefaultValue("")
			    .AddColumn(FundAddress)
			    .AsString(Default_Memo_Size)
			    .Nullable()
			    .WithDefaultValue("");
		}

		protected override void AlterData()
		{
		}

		protected override void ApplyConstraints()
		{

		}

		protected override void DropObsoleteSchema()
		{

		}
	}
}
