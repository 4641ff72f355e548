/*
 * Deletion event for a shop; the inherited RecordId is its only payload.
 */
namespace Talneren.Loyalty.IntegrationEvents.Shop
{
    public class ShopDeletedEvent: EntityIntegrationEvent
    {
    }
}
