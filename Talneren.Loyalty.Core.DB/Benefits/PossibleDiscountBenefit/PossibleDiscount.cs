/*
 * Pairs a discount with a quantity and a product list. Every setter is protected, so outside code
 * can create an instance but cannot fill it.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Benefits.DiscountBenefit;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Benefits.PossibleDiscountBenefit
{
    public class PossibleDiscount
    {
        public Discount Discount { get; protected set; }
        
        public int Quantity { get; protected set; }
        
        public IList<Product> Products { get; protected set; }     
    }
}
