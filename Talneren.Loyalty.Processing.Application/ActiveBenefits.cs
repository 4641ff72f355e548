/*
 * Groups PurchaseBenefit items into separate lists, one per role named on each property, and pairs
 * each applied promo code with its promotion. Every list starts empty, and the numbers passed to
 * the constructors are only initial capacities.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;

namespace Talneren.Loyalty.Processing.Application
{
    public class ActiveBenefits
    {
        public List<PurchaseBenefit> Discounts { get; set; } = new List<PurchaseBenefit>(4);
        public List<PurchaseBenefit> PossibleDiscounts { get; set; } = new List<PurchaseBenefit>(2);
        public List<PurchaseBenefit> BonusCharges { get; set; } = new List<PurchaseBenefit>(4);
        public List<PurchaseBenefit> AllowBonusPayments { get; set; } = new List<PurchaseBenefit>(2);
        public List<AppliedPromoCode> AppliedPromoCodes { get; set; } = new List<AppliedPromoCode>(2);
    }

    public class AppliedPromoCode
    {
        public Promotion Promotion { get; set; }
        public PromoCode PromoCode { get; set; }
    }
}
