/*
 * Adds a non-null boolean IsOriginalSubmission column to EmployeePaymentSummary. The default of
 * true gives existing rows a value, so the NOT NULL rule can hold on a table that already has
 * data.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0133;

[Migration(133)]
public class V133Upgrade : VersionUpgrade
{
    public static string EmployeePaymentSummaryTable = "EmployeePaymentSummary";
    public static string IsOriginalSubmissionColumn = "IsOriginalSubmission";

    protected override void AddNewSchema()
    {
        Alter.Table(EmployeePaymentSummaryTable)
            .AddColumn(IsOriginalSubmissionColumn).AsBoolean().NotNullable().WithDefaultValue(true);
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
