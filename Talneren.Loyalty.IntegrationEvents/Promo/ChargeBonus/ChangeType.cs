/*
 * Ways to state a charge Amount; PercentOfPurchase is the default value (0).
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonus {
    public enum ChargeType {
        PercentOfPurchase,
        FixedCount
    }
}
