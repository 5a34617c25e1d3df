/*
 * Makes no schema, constraint or drop change. Its only step is a query that returns at most one
 * row of the version table.
 */
using System.Linq;
using FluentMigrator;
using FluentMigrator.Builders;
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

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0114
{
    [Migration(114)]
    public class V114Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
		}

        protected override void AlterData()
        {
			// The statement only selects, so no row is changed by this upgrade.
			Execute.Sql("select top(1) * from DbVersionInfo");
		}

        protected override void ApplyConstraints()
        {

        }

        protected override void DropObsoleteSchema()
        {

        }
	}
}
