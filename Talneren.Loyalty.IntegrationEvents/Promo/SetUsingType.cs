/*
 * Lists set-usage modes, and AndCombinationsAllowed aliases OnceForPurchase, so both have value 0.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public enum SetUsingType
    {
        OnceForPurchase,
        ForEverySet,
        AndCombinationsAllowed = OnceForPurchase
    }
}
