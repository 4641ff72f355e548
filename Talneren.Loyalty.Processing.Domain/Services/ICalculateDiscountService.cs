using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    /// <summary>
    /// Both members return void, so their results go into the objects passed in.
    /// </summary>
    public interface ICalculateDiscountService
    {
        void CalculateDiscounts(Purchase purchase, PromoGroup rootPromoGroup);
        void DistributeBonus(IList<PurchaseProduct> products, double bonusToPay, double[] allowBonusPaymentPercents);
    }
}
