/*
 * Declares placing one contact using the given recency, frequency and monetary segment lists, and
 * counting segment quantity over a dictionary of contacts keyed by Guid.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public interface IRFMSegmentService
    {
        Contact Segment(Contact contact, IList<RecencySegment> recencySegments, IList<FrequencySegment> frequencySegments, IList<MonetarySegment> monetarySegments);
        int CountSegmentQuantity(IRFMSegment segment, IDictionary<System.Guid, Contact> contacts);
    }
}
