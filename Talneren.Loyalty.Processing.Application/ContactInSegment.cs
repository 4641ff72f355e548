/*
 * Records that a contact belongs to a segment as a pair of ids. The protected parameterless
 * constructor allows creation without arguments by derived or reflection-based code.
 */
using System;

namespace Talneren.Loyalty.Processing.Application
{
    public class ContactInSegment
    {
        public Guid ContactId { get; set; }
        public Guid SegmentId { get; set; }

        public ContactInSegment(Guid contactId, Guid segmentId)
        {
            ContactId = contactId;
            SegmentId = segmentId;
        }

        protected ContactInSegment()
        {
        }
    }
}
