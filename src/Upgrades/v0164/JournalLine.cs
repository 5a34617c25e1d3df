namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0164
{
    /// <summary>
    /// Holds a subset of data taken from the BusinessEvent table.
    /// </summary>
    internal class JournalLine
    {
        public int BusinessEventId { get; set; }

        public int ForeignCurrencyId { get; set; }

        public int AccountRecordId { get; set; }

        /// <summary>
        /// Amount and AmountForeign are the two amounts of the same line. IsCredit tells which side
        /// it posts to.
        /// </summary>
        public decimal Amount { get; set; }

        public decimal AmountForeign { get; set; }

        public bool IsCredit { get; set; }
    }
}
