/*
 * Creation and update events for a promo code pool, each carrying the pool id, name and usage
 * flags.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.PromoCodePool
{
  public class PromoCodePoolCreatedEvent : EntityIntegrationEvent
  {
    public Guid PoolId { get; set; }
    public string Name { get; set; }
    public bool CanUseManyTimes { get; set; }
    public bool IsLimitValidity { get; set; }
    /// <summary>
    /// Only the created event has IsReferral; the updated event below leaves it out, so this flag
    /// is sent only on creation.
    /// </summary>
    public bool IsReferral { get; set; }
  }

  public class PromoCodePoolUpdatedEvent : EntityIntegrationEvent
  {
    public Guid PoolId { get; set; }
    public string Name { get; set; }
    public bool CanUseManyTimes { get; set; }
    public bool IsLimitValidity { get; set; }
  }
}
