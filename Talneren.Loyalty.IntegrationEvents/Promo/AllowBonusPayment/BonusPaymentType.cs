/*
 * Bonus payment kinds; PercentOfPurchase is the default value (0), so an unset BonusPaymentType
 * reads as PercentOfPurchase.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.AllowBonusPayment {
    public enum BonusPaymentType {
        PercentOfPurchase,
        FixedCount
    }
}
