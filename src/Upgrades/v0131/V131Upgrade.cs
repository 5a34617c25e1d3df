/*
 * Adds a nullable Guid TransactionUID column to BusinessEvent and an ascending index on it. The
 * column is added first so that the index has a column to cover.
 */
namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0131;

[Migration(131)]
public class V131Upgrade : VersionUpgrade
{
	private const string BusinessEventTable = "BusinessEvent";

	private const string TransactionUidColumn = "TransactionUID";

	protected override void AddNewSchema()
	{
		Alter.Table(BusinessEventTable).AddColumn(TransactionUidColumn).AsGuid().Nullable();
		AddIndex(BusinessEventTable, TransactionUidColumn).Ascending();
	}

	protected override void AlterData() { }

	protected override void ApplyConstraints() { }

	protected override void DropObsoleteSchema() { }
}
