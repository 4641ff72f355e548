using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Цена товара
    /// </summary>
    public class ProductPrice
    {
        /// <summary>
        /// Id product
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Id price list
        /// </summary>
        public Guid PriceListId { get; set; }

        /// <summary>
        /// Product price
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Price is a raw double rather than Money, so no two-decimal rounding applies.
        /// </summary>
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
