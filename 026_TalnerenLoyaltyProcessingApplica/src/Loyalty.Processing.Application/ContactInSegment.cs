namespace Talneren.Loyalty.Processing.Application
{
    public class ContactInSegment
    {
        public int ContactId { get; set; }
        public int SegmentId { get; set; }

        public ContactInSegment(int contactId, int segmentId)
        {
            ContactId = contactId;
            SegmentId = segmentId;
        }

        protected ContactInSegment()
        {
        }
    }
}
