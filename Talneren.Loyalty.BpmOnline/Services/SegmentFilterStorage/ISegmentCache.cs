/*
 * Declares a SegmentFilter cache with lookup by Guid id and storing of a filter.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage
{
    public interface ISegmentCache
    {
        SegmentFilter GetById(Guid id);
        void Set(SegmentFilter filter);
    }
}
