/*
 * Migration 96 adds a Month column to EmployeePayrollCategoryRegister and fills it from each row's
 * position within its register group. The schema step creates the column with -1 for existing
 * rows; the data step queues SetMonth, which reads each row's offset from the smallest RecordId
 * sharing its EmployeePayrollCategoryRegistersId and writes that offset back with one UPDATE per
 * row.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0096
{
    using System.Collections.Generic;
    using System.Data;

    using FluentMigrator;
    using FluentMigrator.Expressions;

    [Migration(96)]
    public class V96Upgrade : VersionUpgrade
    {
        private const string DbTableRegister = "EmployeePayrollCategoryRegister";
        private const string DbColumnRecordId = "RecordID";
        private const string DbColumnMonth = "Month";

        /// <summary>
        /// Period is RecordId minus the group's smallest RecordId, so a group holding ids 40, 41
        /// and 45 yields 0, 1 and 5; rows with a NULL group id join no group and are not returned.
        /// </summary>
        private const string EmpPayCatRegisterMonthValueQry = "SELECT PayCatReg.RecordId, (PayCatReg.RecordId-MinId) AS [Period] FROM EmployeePayrollCategoryRegister PayCatReg " +
                                                              "INNER JOIN (SELECT EmployeePayrollCategoryRegistersId, MIN(RecordId) AS MinId " +
                                                              "FROM EmployeePayrollCategoryRegister " +
                                                              "GROUP BY EmployeePayrollCategoryRegistersId) G " +
                                                              "ON PayCatReg.EmployeePayrollCategoryRegistersId=G.EmployeePayrollCategoryRegistersId";

        protected override void AddNewSchema()
        {
            // -1 satisfies NotNullable for existing rows and stays on any row SetMonth does not
            // update.
            this.Alter.Table(DbTableRegister).AddColumn(DbColumnMonth).AsInt32().NotNullable().WithDefaultValue(-1);
        }

        protected override void AlterData()
        {
            // SetMonth needs the processor to both read and update, so it is queued as a task.
            this.Task.Add(SetMonth);
        }

        private static void SetMonth(IMigrationProcessor processor)
        {
            var data = processor.Read(EmpPayCatRegisterMonthValueQry);

            // No result table means there is nothing to set.
            if (data.Tables.Count == 0)
            {
                return;
            }

            foreach (DataRow row in data.Tables[0].Rows)
            {
                var set = new List<KeyValuePair<string, object>>
                              {
                                  new KeyValuePair<string, object>(DbColumnMonth, row["Period"])
                              };

                // row["RecordID"] finds the query's RecordId column because DataTable column
                // lookup ignores case when no other column differs only by case.
                var where = new List<KeyValuePair<string, object>>
                                { new KeyValuePair<string, object>(DbColumnRecordId, row["RecordID"]) };

                var expression = new UpdateDataExpression()
                                     {
                                         TableName = DbTableRegister,
                                         Set = set,
                                         Where = where
                                     };

                processor.Process(expression);
            }
        }

        protected override void ApplyConstraints()
        {
        }

        protected override void DropObsoleteSchema()
        {
        }
    }
}
