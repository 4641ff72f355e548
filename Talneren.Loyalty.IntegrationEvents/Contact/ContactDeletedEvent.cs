/*
 * Deletion event for a contact; the inherited RecordId is its only payload.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public class ContactDeletedEvent: EntityIntegrationEvent
    {
    }
}
