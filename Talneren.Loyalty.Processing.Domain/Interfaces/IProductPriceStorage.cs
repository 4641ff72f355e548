/*
 * Checks for, and reads, a product's price within a price list, in TryGet style.
 */
namespace Talneren.Loyalty.Processing.Domain.Interfaces
{
    public interface IProductPriceStorage
    {
        bool ExistPriceForProduct(Product product, PriceList priceList);
        bool TryGetProductPrice(Product product, PriceList priceList, out double price);
    }
}
