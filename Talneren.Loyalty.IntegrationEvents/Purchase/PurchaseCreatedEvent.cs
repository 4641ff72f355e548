/*
 * Event for a new purchase. It carries the purchase's identity, the contact, shop and cashdesk,
 * its products, payments, bonus charges and expenses, and its promo codes. It also holds status,
 * payment form, delivery method, total amount and custom fields.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
  public class PurchaseCreatedEvent : EntityIntegrationEvent
  {
    public Guid PurchaseId { get; set; }
    public string ExternalId { get; set; }
    public string Number { get; set; }
    public DateTime Date { get; set; }
    public Guid ContactId { get; set; }
    public Guid ShopId { get; set; }
    public Guid CashdeskId { get; set; }

    public PurchaseProductDto[] Products { get; set; }
    public PaymentDto[] Payments { get; set; }
    public BonusChargeDto[] Charges { get; set; }
    public BonusExpenseDto[] Expenses { get; set; }
    public Guid[] PromoCodes { get; set; }

    public PurchaseStatus Status { get; set; }

    /// <summary>
    /// Extra fields keyed by name, with values of any type as object.
    /// </summary>
    public Dictionary<string, object> CustomFields { get; set; }
    public PaymentForm PaymentForm { get; set; }
    public DeliveryMethod DeliveryMethod { get; set; }
    public double Amount { get; set; }
  }
}
