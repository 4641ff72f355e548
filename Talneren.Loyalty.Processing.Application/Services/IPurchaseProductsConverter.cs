/*
 * Converts incoming product DTOs into a converter result wrapped in a Result. There are three
 * overloads: plain products, products with discounts and products with a minimum price. Each
 * overload takes an isNoTracking flag that defaults to false.
 */
using Talneren.Common;
using Talneren.Loyalty.Processing.Application.SharedDto;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public interface IPurchaseProductsConverter
    {
        Result<PurchaseProductsConverterResult> CreatePurchaseProducts(ProductDto[] commandProducts, bool isNoTracking = false);
        Result<PurchaseProductsConverterResult> CreatePurchaseProducts(ProductWithDiscountsDto[] commandProducts, bool isNoTracking = false);
        Result<PurchaseProductsConverterResult> CreatePurchaseProducts(ProductWithMinPriceDto[] commandProducts, bool isNoTracking = false);
    }
}
