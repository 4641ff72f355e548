/*
 * Event for a new unsubscribe reason, carrying its id and code.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.UnsubscribeReason
{
  public class UnsubscribeReasonCreatedEvent: EntityIntegrationEvent
  {
    public Guid UnsubscribeReasonId { get; set; }
    public string Code { get; set; }
  }
}
