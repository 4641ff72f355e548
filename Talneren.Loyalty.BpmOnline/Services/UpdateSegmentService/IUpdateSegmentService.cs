/*
 * Declares updating all segments, or updating one contact's membership across segments.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService
{
    public interface IUpdateSegmentService
    {
        void UpdateSegments();
        void UpdateContactInSegments(Guid contactId);
    }
}
