/*
 * Adds four nullable text columns to CompanyPreferences that hold the default email subject and
 * body for new and amended payment summaries. Each column takes one of the texts below as its
 * column default. The public names and texts are reused by V136Upgrade, which fills any remaining
 * nulls and then makes the columns non-null.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0134;

[Migration(134)]
public class V134Upgrade : VersionUpgrade
{
    public static string CompanyPreferencesTable = "CompanyPreferences";
    public static string DefaultNewPaySummaryEmailSubjectColumn = "DefaultNewPaySummaryEmailSubject";
    public static string DefaultNewPaySummaryEmailBodyColumn = "DefaultNewPaySummaryEmailBody";
    public static string DefaultAmendmentPaySummaryEmailSubjectColumn = "DefaultAmendmentPaySummaryEmailSubject";
    public static string DefaultAmendmentPaySummaryEmailBodyColumn = "DefaultAmendmentPaySummaryEmailBody";
    public static string NewSubject = "Your payment summary";
    /// <summary>
    /// The \r\n pairs are stored as line breaks between the paragraphs of the body.
    /// </summary>
    public static string NewBody = "Here's a copy of your payment summary. It shows the amounts we paid you and withheld during the financial year.\r\nKeep this document for your tax records. You might need it when preparing your tax return.\r\nThank you";
    public static string AmendedSubject = "Your payment summary has been amended";
    public static string AmendedBody = "We've amended the payment summary that was previously provided to you.\r\nA copy of the amended payment summary is attached, and you should keep it for your tax records. Use this document when preparing your tax return.\r\nThank you";

    protected override void AddNewSchema()
    {
        // Subjects are limited to 256 characters and bodies use Default_Memo_Size. V136Upgrade
        // restates these same sizes when it alters the columns, so both files must be changed
        // together.
        Alter.Table(CompanyPreferencesTable)
            .AddColumn(DefaultNewPaySummaryEmailSubjectColumn).AsString(256).Nullable().WithDefaultValue(NewSubject)
            .AddColumn(DefaultNewPaySummaryEmailBodyColumn).AsString(Default_Memo_Size).Nullable().WithDefaultValue(NewBody)
            .AddColumn(DefaultAmendmentPaySummaryEmailSubjectColumn).AsString(256).Nullable().WithDefaultValue(AmendedSubject)
            .AddColumn(DefaultAmendmentPaySummaryEmailBodyColumn).AsString(Default_Memo_Size).Nullable().WithDefaultValue(AmendedBody);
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
