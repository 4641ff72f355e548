/*
 * Contract for computing per-product money discounts from a product list and the promotions that
 * apply to it.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Queries.ProductDiscount
{
    public interface ICalculateDiscountService
    {
        ProductDiscountDto[] CalculateDiscounts(IList<ProductDto> queryProducts, IList<Promotion> promos);
    }
}
