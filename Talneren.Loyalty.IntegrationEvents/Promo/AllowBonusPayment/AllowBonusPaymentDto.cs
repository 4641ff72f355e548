/*
 * Holds an integer amount range, AmountFrom to AmountTo, together with the kind of bonus payment
 * it applies to.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.AllowBonusPayment {
    public class AllowBonusPaymentDto {
        public int AmountFrom { get; set; }
        public int AmountTo { get; set; }
        public BonusPaymentType BonusPaymentType { get; set; }
    }
}
