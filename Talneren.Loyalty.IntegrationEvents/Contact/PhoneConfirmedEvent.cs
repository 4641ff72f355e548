/*
 * Event marking that the contact named by ContactId has confirmed its phone.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Contact
{
  public class PhoneConfirmedEvent: EntityIntegrationEvent
  {
    public Guid ContactId { get; set; }
  }
}
