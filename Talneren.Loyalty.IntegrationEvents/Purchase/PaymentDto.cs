/*
 * A payment on a purchase: id, payment type, amount and bonus type id.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public class PaymentDto
    {
        public Guid Id { get; set; }
        public PaymentType Type { get; set; }
        public double Amount { get; set; }
        public Guid BonusTypeId { get; set; }
    }
}
