/*
 * Migration 209 adds two receipt email columns, a subject and a body, to CompanyPreferences, each
 * with a default value; the data, constraint and drop steps are empty. The class also holds
 * private static helpers that run a select on CompanyInfo and an update on CompanyPreferences
 * through an IMigrationProcessor: SelectCompanyName reads the company name, and
 * UpdateColumnDefaultReceiptEmailSubject writes a value built from that name into the subject
 * column.
 */
using System.Collections.Generic;
using System.Linq;
using FluentMigrator;
using FluentMigrator.Builders.Select;
using FluentMigrator.Expressions;
using FluentMigrator.Runner.Initialization;
using VALNEVIK.Huxley.DataUpgrader.Extensions;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0209
{
    [Migration(209)] // Upgrading to 26.5
    public class V209Upgrade : VersionUpgrade
    {
        public const string TableCompanyPreferences = "CompanyPreferences";
        public const string ColumnDefaultReceiptEmailSubject = "DefaultReceiptEmailSubject";
        public const string ColumnDefaultReceiptEmailBody = "DefaultReceiptEmailBody";
        public const string DefaultReceiptEmailSubjectValue = "";
        public const string DefaultReceiptEmailBodyValue = "";
        public const string ColumnCompanyName = "CompanyName";
        public const string TableCompanyInfo = "CompanyInfo";

        #region Overrides of VersionUpgrade

        protected override void AddNewSchema()
        {
            // The subject is capped at 256 characters, while the body takes the base class size
            // Default_Memo_Size; both columns go into one Alter.Table chain on the same table.
            Alter.Table(TableCompanyPreferences)
                .AddColumn(ColumnDefaultReceiptEmailSubject).AsString(256).WithDefaultValue(DefaultReceiptEmailSubjectValue)
                .AddColumn(ColumnDefaultReceiptEmailBody).AsString(Default_Memo_Size).WithDefaultValue(DefaultReceiptEmailBodyValue);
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

        // ReSharper disable once UnusedMember.Local
        private static void UpdateColumnDefaultReceiptEmailSubjectEqualFromCompanyName(IMigrationProcessor processor)
        {
            var companyName = SelectCompanyName(processor);
            UpdateColumnDefaultReceiptEmailSubject(processor, companyName);
        }

        private static string SelectCompanyName(IMigrationProcessor processor)
        {
            SelectDataExpression selector = new SelectDataExpressionBuilder()
                                     .Column(ColumnCompanyName)
                                     .From(TableCompanyInfo)
                .ToExpression();
            IEnumerable<object> rows = processor.Process(selector);
            // Only the first returned row is read, through a dynamic cast to its CompanyName
            // member; an empty CompanyInfo table yields an empty string instead of letting First
            // throw.
            return rows.Any() ? (string)((dynamic)rows.First()).CompanyName : "";
        }

        private static void UpdateColumnDefaultReceiptEmailSubject(IMigrationProcessor processor, string companyName)
        {
            var receiptEmailSubjectValue = string.Format(DefaultReceiptEmailSubjectValue, companyName);
            var set = new[] {new KeyValuePair<string, object>(ColumnDefaultReceiptEmailSubject, receiptEmailSubjectValue)}.ToList();
            // The where clause matches only rows whose subject still equals
            // DefaultReceiptEmailSubjectValue, so rows that already hold some other subject are
            // left unchanged.
            var where = new[] {new KeyValuePair<string, object>(ColumnDefaultReceiptEmailSubject, DefaultReceiptEmailSubjectValue)}.ToList();
            var update = new UpdateDataExpression
            {
                TableName = TableCompanyPreferences,
                Set = set,
                Where = where
            };
            processor.Process(update);
        }
        #endregion
    }
}
