/*
 * State of one contact subscription: channel, status, type, category and source.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Contact
{
  public class SubscriptionDto
  {
    public Guid Id { get; set; }
    public Channel Channel { get; set; }
    public SubscriptionStatus Status { get; set; }
    public Guid TypeId { get; set; }
    public string Category { get; set; }
    public string Source { get; set; }
    /// <summary>
    /// Nullable, so a subscription with no unsubscribe reason leaves this null.
    /// </summary>
    public Guid? UnsubscribeReasonId { get; set; }
  }
}
