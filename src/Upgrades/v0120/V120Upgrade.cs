/*
 * Adds a nullable time of the last SmartBills request to company settings and an IsAdvisor flag to
 * users. The data, constraint and drop steps do nothing.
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

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0120
{
    [Migration(120)]
    public class V120Upgrade : VersionUpgrade
    {
        public const string CompanySettingsTable = "CompanySettings";
        public const string SmartBillsLastRequestColumn = "SmartBillsLastRequest";

        public const string UserTable = "User";
        public const string IsAdvisorColumn = "IsAdvisor";

        protected override void AddNewSchema()
        {
            // The column is nullable with no default, so existing settings rows hold null until a
            // request time is written.
            Alter.Table(CompanySettingsTable)
                .AddColumn(SmartBillsLastRequestColumn)
                .AsDateTime()
                .Nullable();

            // Non-null with a default of false, so every existing user starts with the flag off.
            Alter.Table(UserTable)
                .AddColumn(IsAdvisorColumn)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);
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
