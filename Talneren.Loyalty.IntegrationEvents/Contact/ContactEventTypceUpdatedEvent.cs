/*
 * Event for a changed contact event type, carrying its code and active flag.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
  public class ContactEventTypeUpdatedEvent : EntityIntegrationEvent
  {
    public string Code { get; set; }
    public bool IsActive { get; set; }
  }
}
