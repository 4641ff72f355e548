/*
 * Pairs a discount with a product count and a list of its segment's products to show;
 * PossibleDiscountService builds these and groups them per promotion.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;

namespace Talneren.Loyalty.Processing.Domain.Benefits.PossibleDiscountBenefit
{
    public class PossibleDiscount
    {
        public Discount Discount { get; protected set; }
        public int Quantity { get; protected set; }
        public IList<Product> Products { get; protected set; }

        public PossibleDiscount(Discount discount, int quantity, IList<Product> products)
        {
            Discount = discount;
            Products = products;
            Quantity = quantity;
        }

        /// <summary>
        /// Takes the count straight from the discount's ProductQuantity, so its special
        /// all-products and whole-receipt values carry over as they are.
        /// </summary>
        public PossibleDiscount(Discount discount, IList<Product> products)
        {
            Discount = discount;
            Products = products;
            Quantity = discount.ProductQuantity;
        }
    }
}
