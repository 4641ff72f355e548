/*
 * Signals a brand deletion and adds no fields beyond its base event.
 */
namespace Talneren.Loyalty.IntegrationEvents.Brand
{
    public class BrandDeletedEvent : EntityIntegrationEvent
    {
    }
}
