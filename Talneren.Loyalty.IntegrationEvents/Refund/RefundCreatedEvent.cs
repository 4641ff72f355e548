/*
 * Event for a refund against a purchase. It carries the refunded products and the bonus changes:
 * new charges, new expenses and the ids of expenses to remove.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.IntegrationEvents.Purchase;

namespace Talneren.Loyalty.IntegrationEvents.Refund
{
    public class RefundCreatedEvent: EntityIntegrationEvent
    {
        public Guid RefundId { get; set; }
        public Guid PurchaseId { get; set; }
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public Guid ShopId { get; set; }
        public RefundProductDto[] Products { get; set; }

        public BonusChargeDto[] Charges { get; set; }
        /// <summary>
        /// The refund adds new expenses and names removed ones by id only, through
        /// RemovedExpenseIds.
        /// </summary>
        public BonusExpenseDto[] NewExpenses { get; set; }
        public Guid[] RemovedExpenseIds { get; set; }
        public Dictionary<string, object> CustomFields { get; set; }
    }
}
