/*
 * A purchase with its external id, number, date, buyer, shop, payments and product lines. Number
 * is publicly settable; the other values are fixed at construction except products, payments and
 * contact, which their Update methods replace wholesale.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Purchase : BaseEntity
    {
        public string ExternalId { get; protected set; }

        public string Number { get; set; }

        public DateTime Date { get; protected set; }

        public Contact Contact { get; protected set; }

        public Shop Shop { get; protected set; }

        /// <summary>
        /// Each Payment holds its type, amount and optional bonus type.
        /// </summary>
        public IList<Payment> Payments { get; protected set; }

        public IList<PurchaseProduct> Products { get; protected set; }

        public Purchase(Guid id, string externalId, string number, DateTime date, Contact contact, Shop shop, IList<Payment> payments, IList<PurchaseProduct> products)
        {
            Id = id;
            ExternalId = externalId;
            Number = number;
            Date = date;
            Contact = contact;
            Shop = shop;
            Payments = payments;
            Products = products;
        }

        /// <summary>
        /// Replaces the list reference rather than merging, so pass the full new set of lines.
        /// </summary>
        public void UpdateProducts(IList<PurchaseProduct> products)
        {
            Products = products;
        }

        public void UpdatePayments(IList<Payment> payments)
        {
            Payments = payments;
        }

        public void UpdateContact(Contact contact)
        {
            Contact = contact;
        }

        protected Purchase() { }
    }
}
