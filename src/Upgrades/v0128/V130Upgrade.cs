/*
 * Adds a nullable integer OnlinePaymentMethod column to BusinessEvent in the schema step, so
 * existing rows are left null. The data, constraint and drop steps do nothing.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0128;

[Migration(130)]
public class V130Upgrade : VersionUpgrade
{
	private const string BusinessEventTable = "BusinessEvent";

	private const string NewColumnName = "OnlinePaymentMethod"; // what type of payment method did it use

	protected override void AddNewSchema()
	{
		Alter.Table(BusinessEventTable).AddColumn(NewColumnName).AsInt32().Nullable();
	}

	protected override void AlterData() { }

	protected override void ApplyConstraints() { }

	protected override void DropObsoleteSchema() { }
}
