/*
 * Event for a new contact event type, carrying its code and active flag.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
  public class ContactEventTypeCreatedEvent : EntityIntegrationEvent
  {
    public string Code { get; set; }
    public bool IsActive { get; set; }
  }
}
