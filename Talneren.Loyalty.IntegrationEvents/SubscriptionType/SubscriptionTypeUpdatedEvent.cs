/*
 * Event for a changed subscription type, carrying only its code.
 */
namespace Talneren.Loyalty.IntegrationEvents.SubscriptionType
{
  public class SubscriptionTypeUpdatedEvent : EntityIntegrationEvent
  {
    public string Code { get; set; }
  }
}
