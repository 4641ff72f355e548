/*
 * Describes one bonus charge: bonus type, double amount, validity window and an optional promotion
 * reference.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public class BonusChargeDto
    {
        public Guid Id { get; set; }
        public Guid BonusTypeId { get; set; }
        public double Amount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public Guid? PromotionId { get; set; }
    }
}
