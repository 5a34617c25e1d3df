namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0197
{
    using FluentMigrator;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// This class executes post and pre build upgrade required for the 2026.X version
    /// </summary>
    [Migration(197)]
    public class V197Upgrade : VersionUpgrade
    {
        /// <summary>
        /// This contant holds the Address Table name added in the DB
        /// </summary>
        public const string AddressTable = "Address";

        /// <summary>
        /// This contant holds the Email column name
        /// </summary>
        public const string EmailColumn = "Email";

        /// <summary>
        /// Use this to add new tables and columns.
        /// </summary>
        protected override void AddNewSchema()
        {
            // The length comes from the shared Default_Memo_Size instead of a literal, so the
            // Email column follows that value. AlterColumn restates the full definition, so
            // Nullable() is needed for addresses without an email to remain valid.
            Alter.Table(AddressTable)
                 .AlterColumn(EmailColumn).AsString(Default_Memo_Size).Nullable();
        }

        /// <summary>
        /// Use this to update data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            //Do Nothing
        }

        /// <summary>
        /// Use this to set constraints (indexes, foreign keys) for new tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
            //Do Nothing
        }

        /// <summary>
        /// Use this to drop old tables and columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
            //Do Nothing
        }
    }
}
