/*
 * Signals a card deletion and adds no fields beyond its base event.
 */
namespace Talneren.Loyalty.IntegrationEvents.Card
{
    public class CardDeletedEvent : EntityIntegrationEvent
    {
    }
}
