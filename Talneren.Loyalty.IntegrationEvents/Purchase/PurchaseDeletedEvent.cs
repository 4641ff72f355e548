/*
 * Deletion event for a purchase; the inherited RecordId is its only payload.
 */
namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public class PurchaseDeletedEvent: EntityIntegrationEvent
    {
    }
}
