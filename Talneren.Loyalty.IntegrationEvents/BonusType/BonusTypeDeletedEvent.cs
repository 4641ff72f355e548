/*
 * Signals a bonus type deletion and adds no fields beyond its base event.
 */
namespace Talneren.Loyalty.IntegrationEvents.BonusType
{
    public class BonusTypeDeletedEvent : EntityIntegrationEvent
    {
    }
}
