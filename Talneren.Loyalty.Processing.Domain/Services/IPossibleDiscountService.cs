/*
 * Computes the possible promotion discounts for a purchase from candidate benefits, given a
 * minDiscount threshold.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Domain.Benefits;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface IPossibleDiscountService
    {
        PossibleDiscountInPromotion[] GetPossibleDiscounts(Purchase purchase, IList<PurchaseBenefit> possibleDiscountBenefits, int minDiscount);
    }
}
