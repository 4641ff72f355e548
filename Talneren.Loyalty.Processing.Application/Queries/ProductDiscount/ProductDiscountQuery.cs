/*
 * Query for the discounts a contact gets at a shop on a date; the handler writes the resolved
 * product Ids into Products.
 */
using System;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Queries.ProductDiscount
{
    public class ProductDiscountQuery : IQuery<ProductDiscountResultDto>
    {
        public Guid ContactId { get; set; }

        public Guid ShopId { get; set; }

        public DateTime Date { get; set; }

        public ProductDto[] Products { get; set; }
    }
}
