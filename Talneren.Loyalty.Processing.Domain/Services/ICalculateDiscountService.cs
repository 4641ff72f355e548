/*
 * Declares a contract for applying promo group discounts to a purchase and spreading a bonus sum
 * across purchase products.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface ICalculateDiscountService
    {
        void CalculateDiscounts(Purchase purchase, PromoGroup rootPromoGroup, bool useMaxDiscount = false);
        void DistributeBonus(IList<PurchaseProduct> products, double bonusToPay, double[] allowBonusPaymentPercents);
    }
}
