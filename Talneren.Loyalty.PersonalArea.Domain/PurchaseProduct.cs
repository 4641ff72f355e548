/*
 * One product line of a purchase: its position Index, the product, quantity and amount. The
 * constructor gives each line a fresh Id and copies product.Id into ProductId, so product must not
 * be null.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class PurchaseProduct : BaseEntity
    {
        public int Index { get; protected set; }

        public Guid ProductId { get; protected set; }

        public Product Product { get; protected set; }

        public double Quantity { get; protected set; }

        public double Amount { get; protected set; }

        public PurchaseProduct(int index, Product product, double quantity, double amount)
        {
            Id = Guid.NewGuid();
            Index = index;
            Product = product;
            ProductId = product.Id;
            Quantity = quantity;
            Amount = amount;
        }

        protected PurchaseProduct() { }
    }
}
