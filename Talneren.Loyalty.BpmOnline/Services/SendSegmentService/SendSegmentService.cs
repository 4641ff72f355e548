/*
 * Keeps Smr<Schema>Segment membership tables in step with segment filters and publishes
 * <Schema>SegmentUpdated events for the differences. SendSegment guards each filter through the
 * injected cache, loads the stored member ids and the ids the filter now matches, sorts both and
 * diffs them by binary search. Added and removed ids go out in chunks of up to 32000, one event
 * per chunk, with table rows inserted or deleted in batches of 320. Dynamic filters are evaluated
 * by paging the schema table 10000 ids at a time. SendUpdatedSegments handles one entity, adding
 * it to each dynamic segment it newly matches.
 */
namespace Talneren.Loyalty.BpmOnline.Services.SendSegmentService
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using Terrasoft.Core;
    using Terrasoft.Core.DB;

    using common = global::Common.Logging;

    using Talneren.Common.Events;
    using Talneren.Loyalty.BpmOnline.Handlers;
    using Talneren.Loyalty.IntegrationEvents.Segments;

    public class SendSegmentService : ISendSegmentService
    {
        #region Private fields
        private readonly UserConnection _userConnection;
        private readonly Handlers.EventLog _eventLog;
        private readonly common.ILog _logger;
        private readonly ISendSegmentCache _cache;
        #endregion

        #region Constants
        /// <summary>
        /// Page size when seeking ids in the schema table; also caps the initial capacity in
        /// Except.
        /// </summary>
        private const int ReadBatchSize = 10000;
        /// <summary>
        /// Most ids carried by one segment event.
        /// </summary>
        private const int SendChunkSize = 32000;
        /// <summary>
        /// Most ids per INSERT or DELETE statement.
        /// </summary>
        private const int InsertChunkSize = 320;
        #endregion

        #region Constructors
        public SendSegmentService(UserConnection userConnection, IEventLog eventBus, ISendSegmentCache cache)
        {
            _userConnection = userConnection;
            // Throws InvalidCastException unless the event log is the concrete Handlers.EventLog,
            // which offers the SaveEvent overload taking a DBExecutor.
            _eventLog = (Handlers.EventLog) eventBus;
            _logger = common.LogManager.GetLogger("Loyalty");
            _cache = cache;
        }
        #endregion

        #region Methods
        public void SendSegment(SegmentFilter segmentFilter)
        {
            // Declared outside the try so finally knows whether this call registered the filter; a
            // call that returned early leaves another call's entry in place.
            var added = false;
            try
            {
                // A false result stops the call without sending anything; only the call that got
                // true removes the entry afterwards.
                added = _cache.TryAdd(segmentFilter);
                if (!added) {
                    return;
                }
                // Replace strips every occurrence of Smr: schema SmrContact gives event
                // ContactSegmentUpdated and table SmrContactSegment.
                var schemaName = segmentFilter.Schema.Replace("Smr", "");
                var updatedEventName = schemaName + "SegmentUpdated";
                var segmentTableName = "Smr" + schemaName + "Segment";
      
                // An all-records segment sends only an All event with empty id lists and leaves
                // the membership table untouched.
                if (segmentFilter.IsAll)
                {
                    _eventLog.SaveEvent(updatedEventName, new SegmentEvent {
                        AddedIds = new Guid[] { },
                        RemovedIds = new Guid[] { },
                        All = true,
                        SegmentId = segmentFilter.Id,
                        Name = segmentFilter.Name
                    });
                }
                else if (segmentFilter.Select != null)
                {
                    // Example: the table holds [B, D] and the filter matches [A, B, C]; forAdd
                    // becomes [A, C] and forRemove [D].
                    var insegment = GetIdsInSegmentTable(segmentTableName, segmentFilter.Id);
                    var ingroup = GetIdsByFilter(segmentFilter);
                    // Except needs its second argument sorted, which holds here because both
                    // loaders sort their results.
                    var forAdd = Except(ingroup, insegment);
                    var forRemove = Except(insegment, ingroup);
                    // An unchanged segment still emits an event, with empty lists and All false.
                    if (forAdd.Count == 0 && forRemove.Count == 0)
                    {
                        _eventLog.SaveEvent(updatedEventName, new SegmentEvent {
                            AddedIds = new Guid[] { },
                            RemovedIds = new Guid[] { },
                            All = false,
                            SegmentId = segmentFilter.Id,
                            Name = segmentFilter.Name
                        });
                    }
                    else
                    {
                        // Additions are sent before removals, each as its own series of chunked
                        // events.
                        SendAdded(updatedEventName, forAdd, segmentTableName, segmentFilter.Id, segmentFilter.Name);
                        SendRemoved(updatedEventName, forRemove, segmentTableName, segmentFilter.Id, segmentFilter.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; chunks already committed stay in the table and
                // event log.
                _logger.Error(ex);
            }
            finally
            {
                if (added)
                {
                    // Releasing the entry lets the next SendSegment for this filter Id run.
                    _cache.TryRemove(segmentFilter.Id, out SegmentFilter removedFilter);
                }
            }
        }

        public void SendUpdatedSegments(IList<SegmentFilter> segmentFilters, Guid entityId)
        {
            if (segmentFilters.Count > 0)
            {
                // Every filter must share the first one's Schema, which is used as given, without
                // the Smr stripping that SendSegment applies.
                var schemaName = segmentFilters[0].Schema;
                var updatedEventName = schemaName + "SegmentUpdated";
                var segmentTableName = "Smr" + schemaName + "Segment";

                foreach (var item in segmentFilters)
                {
                    try
                    {
                        // Only additions happen here: the entity is inserted when a dynamic filter
                        // matches it and the table lacks the pair; this method never removes
                        // members.
                        if (ExistInSegment(item, entityId) && !ExistInSegmentTable(item.Id, entityId, segmentTableName))
                        {
                            // The event and the membership row are written in one transaction; on
                            // failure both are rolled back and the next filter still runs.
                            using (var dbExecutor = _userConnection.EnsureDBConnection())
                            {
                                dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                                try
                                {
                                    _eventLog.SaveEvent(updatedEventName, new SegmentEvent {
                                        AddedIds = new [] { entityId },
                                        RemovedIds = new Guid[] { },
                                        All = false,
                                        SegmentId = item.Id,
                                        Name = item.Name
                                    }, dbExecutor);

                                    new Insert(_userConnection).Into(segmentTableName)
                                        .Set("SegmentId", Column.Const(item.Id))
                                        .Set("Id", Column.Const(entityId))
                                        .Execute(dbExecutor);

                                    dbExecutor.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbExecutor.RollbackTransaction();
                                    _logger.Error(ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a dynamic, non-All filter whose query finds the entity; static and
        /// All filters always give false.
        /// </summary>
        private bool ExistInSegment(SegmentFilter segmentFilter, Guid entityId)
        {
            if (segmentFilter.Type == SegmentType.Dynamic && !segmentFilter.IsAll)
            {
                // Both the condition and the Select are cloned so the shared filter's query is not
                // altered; WrapBlock groups the filter condition so ANDing it with the Id test
                // keeps its own OR logic intact.
                var filter = (QueryCondition) segmentFilter.Select.Condition.Clone();
                filter.WrapBlock();

                var select = (Select) segmentFilter.Select.Clone();
                select.Condition.Clear();

                select.Where("Id").IsEqual(Column.Const(entityId)).And(filter);

                using (var dbExecutor = _userConnection.EnsureDBConnection())
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    if (reader.Read())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool ExistInSegmentTable(Guid segmentId, Guid entityId, string tableName)
        {
            // Top(1) stops at the first row; a non-empty Guid result means the segment already
            // holds the entity.
            var select = new Select(_userConnection).Top(1).Column("Id").From(tableName)
                .Where("SegmentId").IsEqual(Column.Const(segmentId))
                .And("Id").IsEqual(Column.Const(entityId));
            HintsHelper.SpecifyNoLockHints(select, true);

            return select.ExecuteScalar<Guid>() != Guid.Empty;
        }

        /// <summary>
        /// Each chunk of up to 32000 ids yields one event with RemovedIds, then the matching rows
        /// are deleted in statements of at most 320 ids, each filtered by SegmentId.
        /// </summary>
        private void SendRemoved(string eventName, List<Guid> forRemove, string segmentTable, Guid segmentId, string segmentName)
        {
            if (forRemove.Count > 0)
            {
                // The parameter buffer is reused and cleared for each delete statement.
                var parameters = new List<QueryColumnExpression>(InsertChunkSize);
                for (var j = 0; j < forRemove.Count; j += SendChunkSize)
                {
                    var chunk = Math.Min(SendChunkSize, forRemove.Count - j);
                    var chunkList = forRemove.GetRange(j, chunk);
                    using (var dbExecutor = _userConnection.EnsureDBConnection())
                    {
                        dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                        _eventLog.SaveEvent(eventName, new SegmentEvent {
                            AddedIds = new Guid[] { },
                            RemovedIds = chunkList.GetInternalArray(),
                            SegmentId = segmentId,
                            Name = segmentName
                        }, dbExecutor);
                        for (int i = 0; i < chunk; i += InsertChunkSize)
                        {
                            var delete = new Delete(_userConnection).From(segmentTable);
                            var chunkSize = Math.Min(InsertChunkSize, chunk - i);
                            parameters.Clear();
                            for (var k = 0; k < chunkSize; k++)
                            {
                                parameters.Add(Column.Const(chunkList[i + k]));
                            }
                            delete.Where("SegmentId").IsEqual(Column.Const(segmentId)).And("Id").In(parameters);
                            delete.Execute();
                        }
                        dbExecutor.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Each chunk of up to 32000 ids yields one AddedIds event, then multi-row inserts of at
        /// most 320 rows; a failing chunk is rolled back and logged, and the next chunk still runs.
        /// </summary>
        private void SendAdded(string eventName, List<Guid> forAdd, string segmentTable, Guid segmentId, string segmentName)
        {
            if (forAdd.Count > 0)
            {
                for (var j = 0; j < forAdd.Count; j += SendChunkSize)
                {
                    var chunk = Math.Min(SendChunkSize, forAdd.Count - j);
                    var chunkList = forAdd.GetRange(j, chunk);
                    using (var dbExecutor = _userConnection.EnsureDBConnection())
                    {
                        dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                        try
                        {
                            _eventLog.SaveEvent(eventName, new SegmentEvent {
                                AddedIds = chunkList.GetInternalArray(),
                                RemovedIds = new Guid[] { },
                                SegmentId = segmentId,
                                Name = segmentName
                            }, dbExecutor);
                            for (var i = 0; i < chunk; i += InsertChunkSize)
                            {
                                var insert = new Insert(_userConnection).Into(segmentTable);
                                var chunkSize = Math.Min(InsertChunkSize, chunk - i);
                                // Each Values() call starts a new row, so one Insert statement
                                // writes chunkSize rows.
                                for (var e = 0; e < chunkSize; e++)
                                {
                                    var value = chunkList[i + e];
                                    insert.Values()
                                        .Set("SegmentId", Column.Const(segmentId))
                                        .Set("Id", Column.Const(value));
                                }
                                insert.Execute();
                            }
                            dbExecutor.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            dbExecutor.RollbackTransaction();
                            _logger.Error(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ids of inGroup absent from inSegment, in inGroup's order; inSegment must be
        /// sorted ascending because membership is tested with BinarySearch.
        /// </summary>
        private List<Guid> Except(List<Guid> inGroup, List<Guid> inSegment)
        {
            if (inSegment.Count == 0)
            {
                // With nothing to exclude, the input list itself is returned rather than a copy.
                return inGroup;
            }

            // Capacity is capped at 10000 ids, so a large group does not preallocate its full
            // size.
            var result = new List<Guid>(Math.Min(inGroup.Count, ReadBatchSize));
            foreach (var id in inGroup)
            {
                if (!ContainId(inSegment, id))
                {
                    result.Add(id);
                }
            }

            return result;
        }

        /// <summary>
        /// BinarySearch returns a non-negative index only when the id is found, given a list sorted
        /// by Guid.CompareTo.
        /// </summary>
        private static bool ContainId(List<Guid> list, Guid id) => list.BinarySearch(id) >= 0;

        /// <summary>
        /// Only Dynamic and Static types load ids; any other type returns null.
        /// </summary>
        private List<Guid> GetIdsByFilter(SegmentFilter filter)
        {
            _logger.Info($"{filter.Schema} - {filter.Name}");
            List<Guid> result = null;
            if (filter.Type == SegmentType.Dynamic)
            {
                result = GetIdsInDynamicSegment(filter);
            }
            else if (filter.Type == SegmentType.Static)
            {
                result = GetIdsInStaticSegment(filter.Select);
            }
            // List.Sort orders ids by Guid.CompareTo, which the binary search needs; the
            // database's ORDER BY Id is not relied on for that.
            result?.Sort();

            return result;
        }

        /// <summary>
        /// Runs the filter's own Select unchanged and reads its first column as each member id.
        /// </summary>
        private List<Guid> GetIdsInStaticSegment(Select select)
        {
            var result = new List<Guid>(32);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = select.ExecuteReader(dbExecutor))
            {
                while (reader.Read())
                {
                    result.Add(reader.GetGuid(0));
                }
            }

            return result;
        }

        /// <summary>
        /// Keyset paging: each pass seeks up to 10000 schema ids after the previous page's last id,
        /// then runs the filter only within that page's first-to-last Id range. Example: 25000 rows
        /// give pages of 10000, 10000 and 5000, and a fourth, empty seek ends the loop.
        /// </summary>
        private List<Guid> GetIdsInDynamicSegment(SegmentFilter filter)
        {
            var result = new List<Guid>(SendChunkSize);

            var stopwatch = new Stopwatch();
            long elapsedSeekTime = 0;
            long elapsedFilterTime = 0;

            Guid startId;
            Guid endId = Guid.Empty;

            // Cloned and wrapped once, then ANDed onto a fresh clone of the Select in every pass.
            var condition = (QueryCondition) filter.Select.Condition.Clone();
            condition.WrapBlock();

            do
            {
                stopwatch.Reset();
                stopwatch.Start();

                var seek = new Select(_userConnection).Top(ReadBatchSize).Column("Id").From(filter.Schema)
                    .OrderByAsc("Id");

                // The first pass has no lower bound; later passes continue strictly after the last
                // id read.
                if (endId != Guid.Empty)
                {
                    seek.Where("Id").IsGreater(Column.Parameter(endId));
                }

                // Reset before reading so an empty page leaves startId empty and ends the loop.
                startId = Guid.Empty;
                endId = Guid.Empty;

                using (var dbExecutor = _userConnection.EnsureDBConnection())
                using (var reader = seek.ExecuteReader(dbExecutor))
                {
                    if (reader.Read())
                    {
                        // Only the first and last ids of the ascending page are kept, as the range
                        // bounds.
                        startId = endId = reader.GetGuid(0);
                        while (reader.Read())
                        {
                            endId = reader.GetGuid(0);
                        }
                    }
                }
                stopwatch.Stop();
                elapsedSeekTime += stopwatch.ElapsedMilliseconds;
                // Restart zeroes the watch so the filter query is timed separately from the seek.
                stopwatch.Restart();

                if (startId != Guid.Empty)
                {
                    var select = (Select) filter.Select.Clone();
                    select.Condition.Clear();
                    // Both bounds are inclusive, so the page's first and last ids are tested too.
                    select.Where("Id").IsGreaterOrEqual(Column.Const(startId))
                        .And("Id").IsLessOrEqual(Column.Const(endId))
                        .And(condition);

                    select.OrderByAsc("Id");

                    using (var dbExecutor = _userConnection.EnsureDBConnection())
                    using (var reader = select.ExecuteReader(dbExecutor))
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetGuid(0));
                        }
                    }
                }
                stopwatch.Stop();
                elapsedFilterTime += stopwatch.ElapsedMilliseconds;

            } while (startId != Guid.Empty);

            // Logs the summed seek and filter durations across all pages.
            _logger.Info($"SeekTime (ms): {elapsedSeekTime} | FilterTime (ms): {elapsedFilterTime}");

            return result;

        }

        private int GetCountInSegmentTable(string segmentTable, Guid segmentId)
        {
            var select = new Select(_userConnection).From(segmentTable).Column(Func.Count("Id"))
                .Where("SegmentId").IsEqual(Column.Const(segmentId));
            HintsHelper.SpecifyNoLockHints(select, true);
            return select.ExecuteScalar<int>();
        }
        private List<Guid> GetIdsInSegmentTable(string segmentTable, Guid segmentId)
        {
            // The count presizes the list and skips the id query for an empty segment.
            var count = GetCountInSegmentTable(segmentTable, segmentId);
            var result = new List<Guid>(count);
            if (count > 0)
            {
                var select = new Select(_userConnection).From(segmentTable).Column("Id")
                    .Where("SegmentId").IsEqual(Column.Const(segmentId));
                HintsHelper.SpecifyNoLockHints(select, true);
                using (var dbExecutor = _userConnection.EnsureDBConnection())
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetGuid(0));
                    }
                }
                // Sorted so Except can binary-search this list.
                result.Sort();
            }

            return result;
        }
        #endregion
    }
}
