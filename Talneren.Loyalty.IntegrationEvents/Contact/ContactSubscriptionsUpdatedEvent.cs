/*
 * Event carrying a contact's id together with its current list of subscription DTOs after an
 * update.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.IntegrationEvents.Contact
{
  public class ContactSubscriptionsUpdatedEvent : EntityIntegrationEvent
  {
    public Guid ContactId { get; set; }
    public List<SubscriptionDto> Subscriptions { get; set; }
  }
}
