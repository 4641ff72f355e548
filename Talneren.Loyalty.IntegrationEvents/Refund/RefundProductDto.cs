/*
 * Describes one refunded line: product id, price, quantity and a separately carried amount.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Refund
{
    public class RefundProductDto
    {
        public Guid ProductId { get; set; }
        public double Price { get; set; }
        public double Quantity { get; set; }
        public double Amount { get; set; }
    }
}
