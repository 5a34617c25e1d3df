/*
 * Makes the four payment summary email columns added by V134Upgrade non-null. For each column it
 * first sets any row holding null to the matching V134 default text, then alters the column to NOT
 * NULL with the same size V134 used.
 */
using VALNEVIK.Huxley.DataUpgrader.Upgrades.v0134;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0136;

[Migration(136)]
public class V136Upgrade : VersionUpgrade
{
    protected override void AddNewSchema()
    {
    }

    /// <summary>
    /// Each fill runs before its AlterColumn, because making a column NOT NULL while rows still
    /// hold null would fail.
    /// </summary>
    protected override void AlterData()
    {
        ((IUpdateSetSyntax)Update.Table(V134Upgrade.CompanyPreferencesTable))
            .Set(new { DefaultNewPaySummaryEmailSubject = V134Upgrade.NewSubject })
            .Where(new { DefaultNewPaySummaryEmailSubject = (object)null });
        // The anonymous property names in Set and Where are used as the column names, so they must
        // stay equal to the V134 column constants. A null value in Where matches the rows whose
        // value is null.
        Alter.Table(V134Upgrade.CompanyPreferencesTable)
            .AlterColumn(V134Upgrade.DefaultNewPaySummaryEmailSubjectColumn)
            .AsString(256).NotNullable();

        ((IUpdateSetSyntax)Update.Table(V134Upgrade.CompanyPreferencesTable))
            .Set(new { DefaultNewPaySummaryEmailBody = V134Upgrade.NewBody })
            .Where(new { DefaultNewPaySummaryEmailBody = (object)null });
        Alter.Table(V134Upgrade.CompanyPreferencesTable)
            .AlterColumn(V134Upgrade.DefaultNewPaySummaryEmailBodyColumn)
            .AsString(Default_Memo_Size).NotNullable();

        ((IUpdateSetSyntax)Update.Table(V134Upgrade.CompanyPreferencesTable))
            .Set(new { DefaultAmendmentPaySummaryEmailSubject = V134Upgrade.AmendedSubject })
            .Where(new { DefaultAmendmentPaySummaryEmailSubject = (object)null });
        Alter.Table(V134Upgrade.CompanyPreferencesTable)
            .AlterColumn(V134Upgrade.DefaultAmendmentPaySummaryEmailSubjectColumn)
            .AsString(256).NotNullable();

        ((IUpdateSetSyntax)Update.Table(V134Upgrade.CompanyPreferencesTable))
            .Set(new { DefaultAmendmentPaySummaryEmailBody = V134Upgrade.AmendedBody })
            .Where(new { DefaultAmendmentPaySummaryEmailBody = (object)null });
        Alter.Table(V134Upgrade.CompanyPreferencesTable)
            .AlterColumn(V134Upgrade.DefaultAmendmentPaySummaryEmailBodyColumn)
            .AsString(Default_Memo_Size).NotNullable();
    }

    protected override void ApplyConstraints()
    {
    }

    protected override void DropObsoleteSchema()
    {
    }
}
