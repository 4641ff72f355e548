/*
 * Holds the price of one product in one price list as a double, keyed by the two ids. The
 * protected constructor allows creation without arguments.
 */
using System;

namespace Talneren.Loyalty.Processing.Application
{
    public class ProductPrice
    {
        public Guid ProductId { get; set; }
        public Guid PriceListId { get; set; }
        public double Price { get; set; }

        public ProductPrice(Guid productId, Guid priceListId, double price)
        {
            ProductId = productId;
            PriceListId = priceListId;
            Price = price;
        }

        protected ProductPrice()
        {
        }
    }
}
