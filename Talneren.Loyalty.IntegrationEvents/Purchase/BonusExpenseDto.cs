/*
 * A bonus expense on a purchase: id, bonus type, amount and date.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public class BonusExpenseDto
    {
        public Guid Id { get; set; }
        public Guid BonusTypeId { get; set; }
        public double Amount { get; set; }
        public DateTime Date { get; set; }
    }
}
