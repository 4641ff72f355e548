/*
 * Creation and update events for a promoter with the same fields: promoter id, login, password and
 * shop. The update repeats every field rather than sending only the changed ones.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promoter
{
  public class PromoterCreatedEvent : EntityIntegrationEvent
  {
    public Guid PromoterId { get; set; }
    public string Login { get; set; }
    public string Password { get; set; }
    public Guid ShopId { get; set; }
  }

  public class PromoterUpdatedEvent : EntityIntegrationEvent
  {
    public Guid PromoterId { get; set; }
    public string Login { get; set; }
    public string Password { get; set; }
    public Guid ShopId { get; set; }
  }

}
