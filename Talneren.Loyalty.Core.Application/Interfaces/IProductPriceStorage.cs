/*
 * Declares price-list lookups: whether a product has a price, and a try-get returning that price
 * through an out parameter.
 */
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.Interfaces;

public interface IProductPriceStorage
{
    public bool ExistPriceForProduct(Product product, PriceList priceList);

    public bool TryGetProductPrice(Product product, PriceList priceList, out double price);
}
