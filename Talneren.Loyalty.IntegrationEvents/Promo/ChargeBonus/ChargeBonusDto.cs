/*
 * Describes a bonus charge as an integer Amount, read according to Type, plus separate validity
 * settings for activation and expiry.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonus {
    public class ChargeBonusDto {
        public int Amount { get; set; }
        public ChargeType Type { get; set; }
        public ChargeBonusValidityDto Activate { get; set; }
        public ChargeBonusValidityDto Expire { get; set; }
    }
}
