/*
 * One refunded product line with index, price, quantity and amount; as in Refund, every setter is
 * protected.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class RefundProduct : BaseEntity
    {
        public int Index { get; protected set; }
        public Guid ProductId { get; protected set; }
        public Product Product { get; protected set; }
        public double Price { get; protected set; }
        public double Quantity { get; protected set; }
        public double Amount { get; protected set; }
    }
}
