/*
 * Settings for a benefit that allows paying with bonuses, within a whole-number amount range for
 * one bonus type and target.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.AllowBonusPaymentBenefit
{
  public class AllowBonusPaymentDto
  {
    /// <summary>
    /// Both bounds are int, unlike the double amounts in the other benefit DTOs.
    /// </summary>
    public int AmountFrom { get; set; }
    public int AmountTo { get; set; }
    public Guid BonusType { get; set; }
    public TargetType TargetType { get; set; }
    public Guid ProductSegmentId { get; set; }
  }
}
