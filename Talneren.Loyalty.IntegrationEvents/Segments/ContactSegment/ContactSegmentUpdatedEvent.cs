/*
 * Update event for a contact segment, using the shared SegmentEvent fields.
 */
namespace Talneren.Loyalty.IntegrationEvents.Segments.ContactSegment
{
    public class ContactSegmentUpdatedEvent: SegmentEvent
    {
    }
}
