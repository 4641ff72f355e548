/*
 * Assigns a contact to recency, frequency and monetary segments and counts the contacts inside a
 * given segment. Each segment covers the half-open range from From up to but not including Before.
 * This class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public class RFMSegmentService : IRFMSegmentService
    {
        public RFMSegmentService()
        {
        }

        /// <summary>
        /// Returns a new Contact with the same raw values and freshly chosen segment ids. A value
        /// that falls in no segment gets a null id.
        /// </summary>
        public Contact Segment(Contact contact, IList<RecencySegment> recencySegments, IList<FrequencySegment> frequencySegments, IList<MonetarySegment> monetarySegments)
        {
            var recency = GetSegment(recencySegments, contact.Recency)?.Id;
            var frequency = GetSegment(frequencySegments, contact.Frequency)?.Id;
            var monetary = GetSegment(monetarySegments, contact.Monetary)?.Id;
            return new Contact(contact.Id, contact.Recency, contact.Frequency, contact.Monetary, recency, frequency, monetary);
        }

        private IRFMSegment GetSegment(IEnumerable<IRFMSegment> segments, decimal value)
        {
            // The first segment in list order whose range contains the value wins, so overlapping
            // ranges resolve by order. For example, with [0,30) and [30,90), a value of 30 lands
            // in the second segment.
            return segments.FirstOrDefault(s => value >= s.From && value < s.Before);
        }

        /// <summary>
        /// Dispatches on the segment's runtime type to the overload that compares the matching
        /// contact value, and returns -1 for any other type.
        /// </summary>
        public int CountSegmentQuantity(IRFMSegment segment, IDictionary<Guid, Contact> contacts)
        {
            var recencySegment = segment as RecencySegment;
            if (recencySegment != null)
            {
                return CountSegmentQuantity(recencySegment, contacts);
            }
            var frequencySegment = segment as FrequencySegment;
            if (frequencySegment != null)
            {
                return CountSegmentQuantity(frequencySegment, contacts);
            }

            var monetarySegment = segment as MonetarySegment;
            if (monetarySegment != null)
            {
                return CountSegmentQuantity(monetarySegment, contacts);
            }

            return -1;
        }

        private int CountSegmentQuantity(RecencySegment segment, IDictionary<Guid, Contact> contacts)
        {
            // Uses the same half-open test as GetSegment, so these counts agree with how Segment
            // assigns contacts.
            return contacts.Count(cNode => cNode.Value.Recency >= segment.From && cNode.Value.Recency < segment.Before);
        }

        private int CountSegmentQuantity(FrequencySegment segment, IDictionary<Guid, Contact> contacts)
        {
            return contacts.Count(cNode => cNode.Value.Frequency >= segment.From && cNode.Value.Frequency < segment.Before);
        }

        private int CountSegmentQuantity(MonetarySegment segment, IDictionary<Guid, Contact> contacts)
        {
            return contacts.Count(cNode => cNode.Value.Monetary >= segment.From && cNode.Value.Monetary < segment.Before);
        }
    }
}
