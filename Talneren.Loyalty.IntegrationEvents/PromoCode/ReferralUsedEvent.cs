/*
 * Event for a used referral promo code, naming the code, the inviting party and the referral.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.PromoCode
{
  public class ReferralUsedEvent: EntityIntegrationEvent
  {
    public Guid PromocodeId { get; set; }
    public Guid InvitingId { get; set; }
    public Guid ReferralId { get; set; }
  }
}
