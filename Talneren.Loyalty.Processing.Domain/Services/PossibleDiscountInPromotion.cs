/*
 * Groups the possible discounts found for one promotion; PossibleDiscountService creates one per
 * promotion and appends to its Discounts list.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Domain.Benefits.PossibleDiscountBenefit;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class PossibleDiscountInPromotion
    {
        public Promotion Promotion { get; protected set; }
        public IList<PossibleDiscount> Discounts { get; protected set; }

        public PossibleDiscountInPromotion(Promotion promotion, IList<PossibleDiscount> discounts)
        {
            Promotion = promotion;
            Discounts = discounts;
        }
    }
}
