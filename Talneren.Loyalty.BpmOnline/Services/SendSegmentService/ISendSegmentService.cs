/*
 * Declares sending a single segment filter, and sending a list of updated filters together with an
 * entity id.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.SendSegmentService
{
    public interface ISendSegmentService
    {
        void SendSegment(SegmentFilter segmentFilter);
        void SendUpdatedSegments(IList<SegmentFilter> segmentFilters, Guid entityId);
    }
}
