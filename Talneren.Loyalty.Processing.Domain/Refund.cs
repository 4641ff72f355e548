/*
 * Records a return of products against a purchase in a shop, storing each returned line's price,
 * quantity and amount as given. No totals are computed and nothing about the purchase is changed
 * here.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain
{
    public class Refund : BaseEntity
    {
        public string Number { get; protected set; }
        public DateTime Date { get; protected set; }
        public Shop Shop { get; protected set; }
        public Purchase Purchase { get; protected set; }

        public IList<RefundProduct> Products { get; protected set; }

        public Refund(string number,
                      DateTime date,
                      Shop shop,
                      Purchase purchase,
                      IList<RefundProduct> products)
        {
            // Only the refund gets a new Id here; RefundProduct's constructor assigns none.
            Id = Guid.NewGuid();
            Number = number;
            Date = date;
            Shop = shop;
            Purchase = purchase;
            // The product list is kept as passed, with no check against the purchase's own lines.
            Products = products;
        }

        protected Refund() { }
    }

    public class RefundProduct : BaseEntity
    {
        public int Index { get; protected set; }
        public Guid ProductId { get; protected set; }
        public Product Product { get; protected set; }

        public double Price { get; protected set; }
        public double Quantity { get; protected set; }
        public double Amount { get; protected set; }

        /// <summary>
        /// Reads product.Id, so product must be non-null; the amount is not derived from price and
        /// quantity.
        /// </summary>
        public RefundProduct(int index, Product product, double price, double quantity, double amount)
        {
            Index = index;
            Product = product;
            ProductId = product.Id;
            Price = price;
            Quantity = quantity;
            Amount = amount;
        }

        protected RefundProduct() { }
    }
}
