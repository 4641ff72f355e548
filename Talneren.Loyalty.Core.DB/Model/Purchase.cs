/*
 * A purchase with its contact, shop, cashdesk, payments, products, promo codes and custom fields.
 * The main constructor sets defaults for payment form and delivery method. It sets the starting
 * status from the payment count, and takes the amount from the product lines when none is given.
 * The second constructor runs the same steps and then replaces the generated Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Core.DB.Enums;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class Purchase : BaseEntity
    {
        public string ExternalId { get; protected set; }
        public string Number { get; set; }
        public PurchaseStatus Status { get; set; }
        public DateTime Date { get; protected set; }
        public DateTime ShipmentDate { get; set; }
        public Contact Contact { get; set; }
        public Shop Shop { get; protected set; }
        public Cashdesk Cashdesk { get; protected set; }
        public IList<Payment> Payments { get; set; }
        public IList<PurchaseProduct> Products { get; set; }
        public IList<PromoCodeInPurchase> PromoCodes { get; set; }
        public Dictionary<string, object> CustomFields { get; set; }
        public PaymentForm PaymentForm { get; set; }
        public DeliveryMethod DeliveryMethod { get; set; }
        public double Amount { get; set; }

        /// <summary>
        /// payments must be non-null, because its Count is read. products must be non-null when
        /// amount is null, because Sum then reads it.
        /// </summary>
        public Purchase(string externalId, string number, DateTime date, Contact contact, Shop shop, Cashdesk cashdesk,
            double? amount, IList<Payment> payments,
            IList<PurchaseProduct> products, IList<PromoCodeInPurchase> promoCodes,
            Dictionary<string, object> customFields, PaymentForm? paymentForm, DeliveryMethod? deliveryMethod)
        {
            Id = Guid.NewGuid();
            ExternalId = externalId;
            Number = number;
            Date = date;
            Contact = contact;
            Payments = payments;
            Shop = shop;
            Cashdesk = cashdesk;
            Products = products;
            PromoCodes = promoCodes;
            CustomFields = customFields;
            PaymentForm = paymentForm ?? PaymentForm.FullPayment;
            DeliveryMethod = deliveryMethod ?? DeliveryMethod.Pickup;
            // Example: one payment gives PartiallyPaid and an empty list gives New. Completed and
            // Canceled are never set here.
            Status = payments.Count > 0 ? PurchaseStatus.PartiallyPaid : PurchaseStatus.New;
            // Only a null amount triggers the sum, so an explicit 0 stays 0. For example, products
            // of 100 and 250.5 with no amount give 350.5, and an empty list gives 0.
            Amount = amount ?? products.Sum(p => p.Amount);
        }

        public Purchase(Guid id, string externalId, string number, DateTime date, Contact contact, Shop shop, Cashdesk cashdesk,
            double? amount, IList<Payment> payments,
            IList<PurchaseProduct> products, IList<PromoCodeInPurchase> promoCodes,
            Dictionary<string, object> customFields, PaymentForm? paymentForm, DeliveryMethod? deliveryMethod)
            : this(externalId, number, date, contact, shop, cashdesk, amount, payments, products, promoCodes, customFields, paymentForm, deliveryMethod)
        {
            // Overwrites the Guid generated by the chained constructor with the caller's id.
            Id = id;
        }

        protected Purchase()
        {
        }
    }
}
