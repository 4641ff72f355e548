/*
 * One product line of a purchase: price, quantity and amount as given, plus paid bonuses,
 * discounts, a minimum price and custom fields.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class PurchaseProduct : BaseEntity
    {
        public int Index { get; protected set; }
        public Guid ProductId { get; protected set; }
        public Product Product { get; protected set; }
        public double Price { get; protected set; }
        public double Quantity { get; set; }
        public double Amount { get; set; }
        public double PaidBonusesAmount { get; set; }
        public List<ProductDiscount> Discounts { get; protected set; }
        public double? MinPrice { get; protected set; }
        public Dictionary<string, object> CustomFields { get; protected set; }

        /// <summary>
        /// Amount is stored as passed, not computed from price and quantity. Discounts, MinPrice
        /// and CustomFields stay null, and PaidBonusesAmount stays 0. product must be non-null,
        /// because its Id is read.
        /// </summary>
        public PurchaseProduct(int index, Product product, double price, double quantity, double amount)
        {
            Id = Guid.NewGuid();
            Index = index;
            Product = product;
            ProductId = product.Id;
            Price = price;
            Quantity = quantity;
            Amount = amount;
        }

        protected PurchaseProduct()
        {
        }
    }
}
