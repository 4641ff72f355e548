/*
 * Describes one purchased line: product id and code, price, quantity, discounts and custom fields.
 * Amount is set on its own and is not computed from Price and Quantity here.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public class PurchaseProductDto
    {
        public Guid ProductId { get; set; }
        public string Code { get; set; }
        public double Price { get; set; }
        public double Quantity { get; set; }
        public double Amount { get; set; }
        public ProductDiscountDto[] Discounts { get; set; }
        public Dictionary<string, object> CustomFields { get; set; }
    }
}
