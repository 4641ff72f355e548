/*
 * Null-object segment cache: every lookup misses with null and Set stores nothing.
 */
namespace Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage
{
    using System;

    public class DisabledSegmentCache : ISegmentCache
    {
        public SegmentFilter GetById(Guid id) => null;

        public void Set(SegmentFilter filter)
        {
        }
    }
}
