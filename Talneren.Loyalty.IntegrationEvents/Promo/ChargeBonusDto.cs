/*
 * Describes a bonus charge as an integer amount, a ChargeType and a nested validity period.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public class ChargeBonusDto
    {
        public int Amount { get; set; }
        public ChargeType Type { get; set; }
        public ChargeBonusValidityDto Validity { get; set; }
    }
}
