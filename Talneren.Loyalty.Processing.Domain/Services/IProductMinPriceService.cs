/*
 * Adjusts discounts across purchase products and computes the bonus discount still available for a
 * single product.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface IProductMinPriceService
    {
        void AdjustDiscounts(IList<PurchaseProduct> product);
        double CalculateAvailableBonusDiscount(PurchaseProduct product);
    }
}
