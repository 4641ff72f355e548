/*
 * Collects the discounts for the product at a given index, with a running total that starts at
 * zero.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class ProductDiscount
    {
        public ProductDiscount(int index)
        {
            Index = index;
            Discounts = new List<DiscountValue>(1);
            TotalDiscount = 0.0;
        }

        public int Index { get; }
        public List<DiscountValue> Discounts { get; }
        /// <summary>
        /// Not derived from Discounts; it changes only when assigned.
        /// </summary>
        public double TotalDiscount { get; set; }
    }
}
