/*
 * Charge kinds with implicit values 0 and 1, so an unset field defaults to PercentOfPurchase.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public enum ChargeType
    {
        PercentOfPurchase,
        FixedCount
    }
}
