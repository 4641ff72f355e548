/*
 * One discount on a purchase: either a promotion discount as a percent with its benefit, or money
 * spent from bonuses. Each constructor fills only its own fields, so Benefit stays null for spent
 * bonuses.
 */
using Talneren.Loyalty.Processing.Domain.Benefits;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class DiscountValue
    {
        public DiscountValue(PurchaseBenefit benefit, double discountPercent)
        {
            Benefit = benefit;
            Type = DiscountType.Promotion;
            DiscountPercent = discountPercent;
        }

        public DiscountValue(double discountInMoney)
        {
            Type = DiscountType.SpentBonus;
            DiscountInMoney = discountInMoney;
        }

        public PurchaseBenefit Benefit { get; }

        public DiscountType Type { get; }

        public double DiscountInMoney { get; set; }

        public double DiscountPercent { get; set; }
    }
}
