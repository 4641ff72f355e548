/*
 * Reports a bonus charged to a contact: the charge Id, bonus type, amount as a double and the
 * validity window.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.ChargeBonus
{
    public class BonusChargedEvent : EntityIntegrationEvent
    {
        public Guid Id { get; set; }

        public Guid ContactId { get; set; }
        public Guid TypeId { get; set; }
        public double Amount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
    }
}
