/*
 * Event for a spent bonus amount of one type, for a contact on a date.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.ExpenseBonus
{
    public class BonusExpensedEvent : EntityIntegrationEvent
    {
        /// <summary>
        /// A separate field from the inherited RecordId; nothing here links the two.
        /// </summary>
        public Guid Id { get; set; }

        public Guid ContactId { get; set; }
        public Guid TypeId { get; set; }
        public double Amount { get; set; }
        public DateTime Date { get; set; }
    }
}
