/*
 * Event for a completed purchase, carrying its bonus charges, products and date.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
  public class PurchaseCompletedEvent: EntityIntegrationEvent
  {
    public Guid PurchaseId { get; set; }
    public BonusChargeDto[] Charges { get; set; }
    public PurchaseProductDto[] Products { get; set; }
    public DateTime Date { get; set; }
  }
}
