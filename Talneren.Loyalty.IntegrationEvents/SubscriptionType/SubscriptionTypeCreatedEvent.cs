/*
 * Event for a new subscription type, carrying only its code.
 */
namespace Talneren.Loyalty.IntegrationEvents.SubscriptionType
{
  public class SubscriptionTypeCreatedEvent : EntityIntegrationEvent
  {
    public string Code { get; set; }
  }
}
