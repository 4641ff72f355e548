/*
 * Detects a gift discount for a set. Such a benefit is a discount of 100 percent (within 0.01)
 * aimed at a segment, with a ProductQuantity other than 0, whose first condition also targets a
 * segment.
 */
using System;
using Talneren.Loyalty.Core.DB.Benefits;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class PurchaseBenefitExtentions
    {
        /// <summary>
        /// Является ли данное вознаграждение даром для попадания в сегмент (не применяется бонусами)
        /// </summary>
        public static bool IsGiftDiscountForSet(this PurchaseBenefit purchaseBenefit)
        {
            // The Count check comes before Conditions[0], so an empty condition list returns false
            // instead of throwing.
            return purchaseBenefit.Type == BenefitType.Discount
                   && Math.Abs(purchaseBenefit.Discount.Amount - 100) < 0.01
                   && !purchaseBenefit.Discount.OnAllProducts()
                   && purchaseBenefit.Discount.TargetType == TargetType.ForSegment
                   && purchaseBenefit.Conditions.Count > 0
                   && purchaseBenefit.Conditions[0].TargetType == TargetType.ForSegment;
        }
    }
}
