/*
 * Declares a two-value enum where OnceForPurchase is 0, so it is the default, and ForEverySet is
 * 1.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit
{
    public enum ChargeType
    {
        OnceForPurchase,
        ForEverySet
    }
}
