/*
 * Declares try-style adding and removing of SegmentFilter items, where removal is keyed by Guid
 * and hands back the removed item.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.SendSegmentService
{
    public interface ISendSegmentCache
    {
        bool TryRemove(Guid key, out SegmentFilter item);
        bool TryAdd(SegmentFilter item);
    }
}
