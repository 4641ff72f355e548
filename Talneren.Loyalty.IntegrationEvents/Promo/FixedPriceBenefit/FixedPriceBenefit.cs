/*
 * Settings for a fixed-price benefit: a type, a product segment, an amount and a price list.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.FixedPriceBenefit
{
  public class FixedPriceDto
  {
        public FixedPriceType Type { get; set; }
        public Guid ProductSegmentId { get; set; }
        public double Amount { get; set; }
        public Guid PriceListId { get; set; }
  }
}
