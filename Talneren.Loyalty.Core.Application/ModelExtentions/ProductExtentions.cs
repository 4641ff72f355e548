/*
 * Passes price questions for a product to the product price storage: whether a price exists in a
 * price list, and what that price is.
 */
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class ProductExtentions
    {
        public static bool ExistPrice(this Product product, PriceList priceList, IProductPriceStorage productPriceStorage)
        {
            return productPriceStorage.ExistPriceForProduct(product, priceList);
        }

        public static bool TryGetPrice(this Product product, PriceList priceList, IProductPriceStorage productPriceStorage, out double price)
        {
            // Returns the storage's result unchanged, with the price in the out parameter.
            return productPriceStorage.TryGetProductPrice(product, priceList, out price);
        }
    }
}
