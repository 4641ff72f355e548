/*
 * Bonus charging settings: the amount and how it is read, the bonus type, activation and
 * expiration rules, and optional constant or percent variants.
 */
namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class ChargeBonus
    {
        public string AmountType { get; set; }
        public double Amount { get; set; }
        public BonusType BonusType { get; set; }
        public Activation Activation { get; set; }
        public Expiration Expiration { get; set; }
        public ConstCharge ConstCharge { get; set; }
        public PercentCharge PercentCharge { get; set; }
    }
}
