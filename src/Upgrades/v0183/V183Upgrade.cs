/*
 * Migration 183 adds a single nullable integer column, OnlinePaymentMethod, to the
 * BusinessEventTemplate table; its other three stages do nothing.
 */
using FluentMigrator;
using VALNEVIK.Huxley.DataUpgrader.Extensions;
using System;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0183
{
    [Migration(183)]
    public class V183Upgrade : VersionUpgrade
    {
        public const string BusinessEventTemplate = "BusinessEventTemplate";
        public const string OnlinePaymentMethod = "OnlinePaymentMethod";

        protected override void AddNewSchema ()
        {
            // The column is nullable and has no default, so rows already in the table get NULL and
            // need no value supplied.
            Alter.Table(BusinessEventTemplate).AddColumn(OnlinePaymentMethod).AsInt32().Nullable();
        }

        protected override void AlterData ()
        {
        }

        protected override void ApplyConstraints ()
        {
        }

        protected override void DropObsoleteSchema ()
        {
        }
    }
}
