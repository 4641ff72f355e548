/*
 * Pairs a promo group with the purchase benefits and applied promo codes gathered for it; both
 * lists start empty with room for two entries.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;

namespace Talneren.Loyalty.Processing.Application
{
    public class PromoGroupWithActiveBenefits
    {
        public PromoGroup Root { get; set; }
        public List<PurchaseBenefit> PossibleDiscounts { get; set; } = new(2);
        public List<AppliedPromoCode> AppliedPromoCodes { get; set; } = new(2);
    }
}
