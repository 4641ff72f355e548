using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    /// <summary>
    /// Type decides whether Discount or ChargeBonus carries the benefit value; both properties
    /// exist side by side.
    /// </summary>
    public class ProductBenefitDto
    {
        // Product Segment which will get benefit
        public Guid ProductSegment { get; set; }
        // Benefit type. Discount or Charge Bonus.
        public BenefitType Type { get; set; }
        // Discount value if Benefit type is Discount
        public DiscountDto Discount { get; set; }
        // Charge bonus value if Benefit type is Charge Bonus 
        public ChargeBonusDto ChargeBonus { get; set; }
    }
}
