/*
 * Migration 290 fills TransactionSource, in AlterData, for BusinessEvent rows whose Type is
 * CashPaymentType or CashReceiptType. Each such event takes the source of the event named by its
 * CustomerPaymentId, else of the event named by its LinkedRefundId, else of an original event
 * reached through a BusinessEventLine of one of the two bank-deposit line types, else 0. A null
 * source is passed over at every step. When IsSqlCe is true, the values are worked out in C# over
 * the migration's connection, with batched reads and then batched writes. Otherwise a single
 * UPDATE ... FROM statement does the same work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using FluentMigrator;

namespace VALNEVIK.Huxley.DataUpgrader.Upgrades.v0290
{
    [Migration(290)]
    public class V290Upgrade : VersionUpgrade
    {
        public const string BusinessEventTable = "BusinessEvent";
        /// <summary>
        /// The first two codes are compared with BusinessEvent.Type and the last two with
        /// BusinessEventLine.Type. They are written straight into the SQL text of both paths.
        /// </summary>
        public const int CashPaymentType = 4;
        public const int CashReceiptType = 5;
        public const int CashReceiptEventBankDepositFromReceivePaymentLineType = 55;
        public const int CashReceiptEventBankDepositFromPayRefundLine = 56;

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AddNewSchema()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void AlterData()
        {
            MigrateTransactionSourceData();
        }

        private void MigrateTransactionSourceData()
        {
            // Execute.WithConnection lets the delegate read rows on the migration's connection
            // before it decides what to write.
            if (IsSqlCe)
            {
                Execute.WithConnection(MigrateFromSqlCe);
                // Returning here keeps the set-based statement from also being queued on this
                // path.
                return;
            }

            MigrateFromSqlServer();
        }

        private void MigrateFromSqlServer()
        {
            // The COALESCE order sets the precedence. A parent whose TransactionSource is null
            // yields null and falls through to the next choice. Every selected row is written, so
            // events with no source found get 0. The subquery keeps only lines whose original
            // event has a non-null source.
            Execute.Sql($@"UPDATE BE
                            SET BE.TransactionSource = COALESCE(
                                ParentBE1.TransactionSource,
                                ParentBE2.TransactionSource,
                                OriginalBE.TransactionSource,
                                0
                            )
                            FROM [{BusinessEventTable}] BE
                            LEFT JOIN [{BusinessEventTable}] ParentBE1 ON BE.CustomerPaymentId = ParentBE1.RecordID
                            LEFT JOIN [{BusinessEventTable}] ParentBE2 ON BE.LinkedRefundId = ParentBE2.RecordID
                            LEFT JOIN (
                                SELECT BEL.ParentBusinessEventId, OriginalBE.TransactionSource
                                FROM [BusinessEventLine] BEL
                                JOIN [BusinessEvent] OriginalBE ON BEL.OriginalEventId = OriginalBE.RecordID
                                WHERE BEL.Type IN ({CashReceiptEventBankDepositFromReceivePaymentLineType}, {CashReceiptEventBankDepositFromPayRefundLine}) AND OriginalBE.TransactionSource IS NOT NULL
                            ) AS OriginalBE ON BE.RecordID = OriginalBE.ParentBusinessEventId
                            WHERE BE.Type IN ({CashPaymentType}, {CashReceiptType});");
        }

        private void MigrateFromSqlCe(IDbConnection connection)
        {
            // Every source is resolved before any write happens, and the results are grouped by
            // target value so that one UPDATE can cover many rows.
            var allUpdates = GetGroupedUpdates(connection);
            ExecuteBatchedUpdates(connection, allUpdates);
        }

        /// <summary>
        /// Issues one UPDATE per source value per 1,000 record IDs, with the IDs written into an IN
        /// list. Example: 2,500 events resolved to 0 and 300 resolved to 3 give batches of 1,000,
        /// 1,000 and 500 for 0, plus one batch of 300 for 3, four statements in all.
        /// </summary>
        private static void ExecuteBatchedUpdates(
            IDbConnection connection, IEnumerable<IGrouping<int,(int RecordId, int TransactionSource)>> groupedUpdates)
        {
            foreach (var group in groupedUpdates)
            {
                // The IDs are materialised into a list so that Count and the repeated Skip/Take
                // work over a fixed sequence.
                var idsInGroup = group.Select(u => u.RecordId).ToList();

                for (var i = 0; i < idsInGroup.Count; i += 1000)
                {
                    var batchIds = idsInGroup.Skip(i).Take(1000);

                    using var batchCommand = connection.CreateCommand();
                    var sql = new StringBuilder();
                    // group.Key is the source value shared by every ID in this batch.
                    sql.Append($"UPDATE {BusinessEventTable} SET TransactionSource = {group.Key} WHERE RecordID IN ({string.Join(",", batchIds)});");

                    batchCommand.CommandText = sql.ToString();
                    batchCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reproduces the set-based UPDATE in three stages. First it reads the candidate events
        /// once. Then it looks up the referenced sources in batches. Finally it chooses a value for
        /// each event in memory, using the same precedence as the COALESCE.
        /// </summary>
        private IEnumerable<IGrouping<int, (int RecordId, int TransactionSource)>> GetGroupedUpdates(IDbConnection connection)
        {
            var updateResults = new List<(int RecordId, int TransactionSource)>();

            // First, get all business events that need updating with their parent IDs
            var cashPaymentReceiptEvents = new List<int>();
            var linkedRefundIds = new List<int>();
            var otherEventIds = new List<int>();
            // These maps are keyed by the event's own RecordID and hold the ID that event
            // references. The plain lists above carry only the referenced IDs, which feed the
            // lookups.
            var customerPaymentToIdMap = new Dictionary<int, int>();
            var linkedRefundToIdMap = new Dictionary<int, int>();


            using (var selectCommand = connection.CreateCommand())
            {
                selectCommand.CommandText = $@"
            SELECT RecordID, CustomerPaymentId, LinkedRefundId
            FROM {BusinessEventTable}
            WHERE Type IN ({CashPaymentType}, {CashReceiptType})";

                using (var reader = selectCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var recordId = reader.GetInt32(0);
                        var customerPaymentId = reader.IsDBNull(1) ? (int?)null : reader.GetInt32(1);
                        var linkedRefundId = reader.IsDBNull(2) ? (int?)null : reader.GetInt32(2);

                        if (customerPaymentId != null)
                        {
                            cashPaymentReceiptEvents.Add(customerPaymentId.Value);
                            customerPaymentToIdMap[recordId] = customerPaymentId.Value;
                        }
                        if (linkedRefundId != null)
                        {
                            linkedRefundIds.Add(linkedRefundId.Value);
                            linkedRefundToIdMap[recordId] = linkedRefundId.Value;
                        }

                        // Every selected event is added here whatever its references. Each one is
                        // therefore checked for line-based sources and receives an update even if
                        // nothing is found.
                        otherEventIds.Add(recordId);
                    }
                }
            }

            // Batch retrieve parent transaction sources for CustomerPaymentId references
            var parentSources = GetParentTransactionSources(connection, cashPaymentReceiptEvents);

            // Batch retrieve parent transaction sources for LinkedRefundId references
            var linkedRefundSources = GetParentTransactionSources(connection, linkedRefundIds);

            // Batch retrieve transaction sources for business event lines (for events whose parent references give none)
            var originalEventSources = GetOriginalEventTransactionSources(connection, otherEventIds);

            // Now process all the data and build the results
            foreach (var recordId in customerPaymentToIdMap.Keys.Concat(linkedRefundToIdMap.Keys).Concat(otherEventIds).Distinct())
            {
                // Stays 0 when no branch below finds a source, matching the final COALESCE
                // argument. The loop's Distinct gives each event one entry even when it appears in
                // several key sets.
                var transactionSource = 0;

                // Check if this event references a CustomerPaymentId
                if (customerPaymentToIdMap.TryGetValue(recordId, out var paymentId) &&
                    parentSources.TryGetValue(paymentId, out var paymentSource))
                {
                    // Example: event 10 has CustomerPaymentId 7 and event 7 has source 3, so event
                    // 10 gets 3. If event 7's source were null, 7 would be absent from
                    // parentSources, and the refund and line checks would be tried next.
                    transactionSource = paymentSource;
                }
                // Check if this event references a LinkedRefundId
                else if (linkedRefundToIdMap.TryGetValue(recordId, out var refundId) &&
                         linkedRefundSources.TryGetValue(refundId, out var refundSource))
                {
                    transactionSource = refundSource;
                }
                // Use business event line data
                else if (originalEventSources.TryGetValue(recordId, out var lineSource))
                {
                    transactionSource = lineSource;
                }

                updateResults.Add((recordId, transactionSource));
            }

            // GROUP BY TransactionSource
            return updateResults.GroupBy(u => u.TransactionSource);
        }

        /// <summary>
        /// Maps referenced RecordIDs to their TransactionSource and leaves out rows where it is
        /// null, so callers fall through to the next choice. With no IDs it returns an empty map
        /// without querying. IDs that match no row are simply absent.
        /// </summary>
        private Dictionary<int, int> GetParentTransactionSources(IDbConnection connection, List<int> ids)
        {
            var result = new Dictionary<int, int>();
            if (ids.Count == 0) { return result; }

            // Process in batches to avoid too many parameters
            for (var i = 0; i < ids.Count; i += 1000)
            {
                // Example: 2,500 IDs give batches starting at 0, 1,000 and 2,000, with sizes
                // 1,000, 1,000 and 500.
                var batchIds = ids.Skip(i).Take(1000);

                using var command = connection.CreateCommand();
                command.CommandText = $@"
            SELECT RecordID, TransactionSource
            FROM {BusinessEventTable}
            WHERE RecordID IN ({string.Join(",", batchIds)})";

                // Because of the using declarations, the reader and command are disposed at the
                // end of each iteration, before the next batch's command runs.
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var recordId = reader.GetInt32(0);
                    if (reader.IsDBNull(1)) { continue; }
                    var transactionSource = reader.GetInt32(1);
                    result[recordId] = transactionSource;
                }
            }

            return result;
        }

        /// <summary>
        /// For each parent event, finds the TransactionSource of an original event linked through a
        /// BusinessEventLine of either bank-deposit line type. It keeps the first non-null value
        /// the reader returns and returns an empty map when given no IDs.
        /// </summary>
        private Dictionary<int, int> GetOriginalEventTransactionSources(
            IDbConnection connection, List<int> parentIds)
        {
            var result = new Dictionary<int, int>();
            if (parentIds.Count == 0) { return result; }

            // Process in batches to avoid too many parameters
            for (var i = 0; i < parentIds.Count; i += 1000)
            {
                var batchIds = parentIds.Skip(i).Take(1000);

                using var command = connection.CreateCommand();
                // Ordering by source within each parent means the first non-null value kept below
                // is the smallest among that parent's lines in the batch.
                command.CommandText = $@"
                SELECT BEL.ParentBusinessEventId, OriginalBE.TransactionSource
                FROM {BusinessEventTable} OriginalBE
                JOIN BusinessEventLine BEL ON BEL.OriginalEventId = OriginalBE.RecordID
                WHERE BEL.ParentBusinessEventId IN ({string.Join(",", batchIds)})
                AND BEL.Type IN ({CashReceiptEventBankDepositFromReceivePaymentLineType}, {CashReceiptEventBankDepositFromPayRefundLine})
                ORDER BY BEL.ParentBusinessEventId, OriginalBE.TransactionSource";

                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var parentId = reader.GetInt32(0);
                    var transactionSource = reader.IsDBNull(1) ? (int?)null : reader.GetInt32(1);

                    // ContainsKey keeps the first value seen for a parent, so later rows for the
                    // same parent, including rows from a later batch, do not overwrite it. Null
                    // sources are skipped rather than stored.
                    if (transactionSource != null && !result.ContainsKey(parentId))
                    {
                        result[parentId] = transactionSource.Value;
                    }
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void ApplyConstraints()
        {
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        protected override void DropObsoleteSchema()
        {
        }
    }
}
