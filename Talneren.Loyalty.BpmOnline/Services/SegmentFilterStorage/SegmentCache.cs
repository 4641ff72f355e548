/*
 * Thread-safe in-memory store of segment filters keyed by filter Id; a missing Id yields null.
 */
namespace Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public class SegmentCache : ISegmentCache
    {
        private readonly IDictionary<Guid, SegmentFilter> _cacheDictionary = new ConcurrentDictionary<Guid, SegmentFilter>();

        public SegmentFilter GetById(Guid id)
        {
            if (_cacheDictionary.TryGetValue(id, out var filter))
                return filter;

            return null;
        }

        public void Set(SegmentFilter filter)
        {
            // Assigning through the indexer replaces any filter already stored under the same Id
            // instead of throwing.
            _cacheDictionary[filter.Id] = filter;
        }
    }
}
