/*
 * Gives the BusinessEvent cached amount and cached tax amount columns a default of 0, then sets
 * their existing nulls to 0. The syntax for adding a default differs by engine, so AddNewSchema
 * picks its statements by IsSqlCe.
 */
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

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0121
{
    [Migration(121)]
    public class V121Upgrade : VersionUpgrade
    {
        protected override void AddNewSchema()
        {
            // SQL Server Compact takes ALTER COLUMN ... SET DEFAULT. The return stops the ADD
            // DEFAULT ... FOR statements below, which serve the other engine, from also running.
            if (IsSqlCe)
            {
                Execute.Sql(string.Format("ALTER TABLE BusinessEvent ALTER COLUMN CachedAmount SET DEFAULT 0"));
                Execute.Sql(string.Format("ALTER TABLE BusinessEvent ALTER COLUMN CachedTaxAmount SET DEFAULT 0"));
                return;
            }
            Execute.Sql(string.Format("ALTER TABLE BusinessEvent ADD DEFAULT 0 FOR CachedAmount"));
            Execute.Sql(string.Format("ALTER TABLE BusinessEvent ADD DEFAULT 0 FOR CachedTaxAmount"));
        }

        protected override void AlterData()
        {
            // A column default only fills later inserts, so existing null amounts are set to 0
            // here.
            Execute.Sql(string.Format("Update BusinessEvent set CachedAmount = 0 where CachedAmount is Null"));
            Execute.Sql(string.Format("Update BusinessEvent set CachedTaxAmount = 0 where CachedTaxAmount is Null"));
        }

        protected override void ApplyConstraints()
        {

        }

        protected override void DropObsoleteSchema()
        {

        }
    }
}
