/*
 * Creation event for a shop segment, using the shared SegmentEvent fields.
 */
namespace Talneren.Loyalty.IntegrationEvents.Segments.ShopSegment
{
    public class ShopSegmentCreatedEvent: SegmentEvent
    {
    }
}
