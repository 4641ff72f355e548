/*
 * Settings for a discount benefit on a product segment, with amount, quantity and set options.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.DiscountBenefit
{
  public class DiscountDto
  {
    public TargetType Type { get; set; }
    public double Amount { get; set; }
    public AmountType AmountType { get; set; }
    public int ProductQuantity { get; set; }
    public Guid ProductSegmentId { get; set; }
    public bool DistributeGiftAmount { get; set; }
    public SetUsingType SetUsingType { get; set; }
  }
}
