/*
 * A promotion in a referral program: its own id, promo id and string data.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.ReferralProgram
{
  public class ReferralProgramPromotionDto
  {
    public Guid Id { get; set; }
    public Guid PromoId { get; set; }
    public string Data { get; set; }
  }
}
