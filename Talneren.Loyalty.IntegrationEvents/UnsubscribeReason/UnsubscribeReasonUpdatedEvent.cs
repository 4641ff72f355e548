/*
 * Event for a changed unsubscribe reason, carrying its id and code.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.UnsubscribeReason
{
  public class UnsubscribeReasonUpdatedEvent : EntityIntegrationEvent
  {
    public Guid UnsubscribeReasonId { get; set; }
    public string Code { get; set; }
  }
}
