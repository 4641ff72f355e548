/*
 * Settable data holder pairing an integer amount with a target type and a product-segment Guid.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit
{
    public class ForEveryMoneyDto
    {
        public int Amount { get; set; }

        public TargetType Type { get; set; }

        public Guid ProductSegmentId { get; set; }
    }
}
