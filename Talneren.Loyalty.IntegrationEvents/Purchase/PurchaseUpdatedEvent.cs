/*
 * Event for a changed purchase. It resends the number, status, products, payments, expenses,
 * custom fields, payment form, delivery method, amount and promo codes, but has no bonus charges.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public class PurchaseUpdatedEvent: EntityIntegrationEvent
    {
        public Guid PurchaseId { get; set; }
        public string Number { get; set; }
        public PurchaseStatus Status { get; set; }
        public PurchaseProductDto[] Products { get; set; }
        public PaymentDto[] Payments { get; set; }
        public BonusExpenseDto[] Expenses { get; set; }
        /// <summary>
        /// Extra fields keyed by name, with object values, as on the created event.
        /// </summary>
        public Dictionary<string, object> CustomFields { get; set; }

        public PaymentForm PaymentForm { get; set; }
        public DeliveryMethod DeliveryMethod { get; set; }
        public double Amount { get; set; }

        public Guid[] PromoCodes { get; set; }
    }
}
