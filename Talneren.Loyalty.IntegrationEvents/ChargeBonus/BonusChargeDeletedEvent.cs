/*
 * Deletion event for a bonus charge; the inherited RecordId is its only payload.
 */
namespace Talneren.Loyalty.IntegrationEvents.ChargeBonus
{
    public class BonusChargeDeletedEvent: EntityIntegrationEvent
    {
    }
}
