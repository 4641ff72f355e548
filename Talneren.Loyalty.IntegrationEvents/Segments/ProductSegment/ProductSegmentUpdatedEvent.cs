/*
 * Update event for a product segment, using the shared SegmentEvent fields.
 */
namespace Talneren.Loyalty.IntegrationEvents.Segments.ProductSegment
{
    public class ProductSegmentUpdatedEvent: SegmentEvent
    {
    }
}
