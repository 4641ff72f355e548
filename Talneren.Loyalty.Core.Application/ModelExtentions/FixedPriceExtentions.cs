/*
 * Decides whether a fixed-price benefit can apply to a purchase. At least one product must lie in
 * the benefit's segment, and for the FromPriceList type at least one product must also have a
 * price in the benefit's price list.
 */
using System.Linq;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Benefits.FixedPriceBenefit;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class FixedPriceExtentions
    {
        /// <summary>
        /// Можно ли применить данное вознаграждение к покупке по критерию попадания товарами в сегмент
        /// </summary>
        public static bool CanApplyForPurchase(
            this FixedPrice fixedPrice,
            Purchase purchase,
            IProductInSegmentStorage productInSegmentStorage,
            IProductPriceStorage productPriceStorage)
        {
            // The two Any checks run separately, so the product found in the segment and the
            // product with a price may be different products.
            return purchase.Products.Any(p => fixedPrice.Segment.ContainsProduct(p.Product, productInSegmentStorage))
                && (fixedPrice.Type != FixedPriceType.FromPriceList || purchase.Products.Any(p => p.Product.ExistPrice(fixedPrice.PriceList, productPriceStorage)));
        }
    }
}
