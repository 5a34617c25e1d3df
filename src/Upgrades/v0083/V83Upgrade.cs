using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0083
{
	[Migration(83)]
	public class V83Upgrade : VersionUpgrade
	{
		protected override void AddNewSchema()
		{
		}

		protected override void AlterData()
		{
			// Check if version is current value in MasterDatabase (asserted by NETLive ProcessVersionChange())
			Execute.Sql("select top(1) * from DbVersionInfo");
		}

		protected override void ApplyConstraints()
		{
		}

		protected override void DropObsoleteSchema()
		{
			// BusinessEvent table indexes were referencing RecordId/SaleId/PurchaseId columns which will
			// be dropped. Drop these indexes before we drop the columns
			Delete.Index("IX_BusinessEvent_Type_DateOccurred_Amounts").IfExists().OnTable("BusinessEvent");
			// IfExists lets the drop pass on databases where an index was never created or is
			// already gone.
			Delete.Index("IX_BusinessEvent_Type_Record").IfExists().OnTable("BusinessEvent");
			Delete.Index("IX_BusinessEvent_Type_RecordID").IfExists().OnTable("BusinessEvent");
			// This index is on BusinessEventLine, not BusinessEvent.
			Delete.Index("IX_BusinessEventLine_Type_Amount").IfExists().OnTable("BusinessEventLine");
		}
	}
}
