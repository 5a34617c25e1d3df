/*
 * Removes duplicate EmployeePaymentSummary rows that share both PaymentSummarySessionId and
 * EmployeePayrollDetailsId, keeping the lowest RecordId in each group, along with the
 * ReportableEmployeePaymentSummaryField rows that point at the removed summaries.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0125;

//no version change
[Migration(125)]
public class V125Upgrade : VersionUpgrade
{
    protected override void AddNewSchema()
    {
    }

    protected override void AlterData()
    {
        // Runs first, while the duplicates still exist to be found. Example: ids 5, 8 and 9 in one
        // group lose 8 and 9 and keep 5.
        Execute.Sql("Delete ReportableEmployeePaymentSummaryField Where EmployeePaymentSummaryId in ( Select EPS2.RecordId from EmployeePaymentSummary EPS1 Join EmployeePaymentSummary EPS2 on EPS1.PaymentSummarySessionId = EPS2.PaymentSummarySessionId and EPS1.EmployeePayrollDetailsId = EPS2.EmployeePayrollDetailsId Where EPS1.RecordId < EPS2.RecordId )");
        Execute.Sql("Delete EmployeePaymentSummary Where RecordId in ( Select EPS2.RecordId from EmployeePaymentSummary EPS1 Join EmployeePaymentSummary EPS2 on EPS1.PaymentSummarySessionId = EPS2.PaymentSummarySessionId and EPS1.EmployeePayrollDetailsId = EPS2.EmployeePayrollDetailsId Where EPS1.RecordId < EPS2.RecordId )");
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
