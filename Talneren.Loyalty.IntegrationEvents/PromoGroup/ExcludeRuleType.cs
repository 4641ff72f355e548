/*
 * Lists exclusion rule kinds: by product or on a purchase.
 */
namespace Talneren.Loyalty.IntegrationEvents.PromoGroup
{
    public enum ExcludeRuleType
    {
        ByProduct,
        OnPurchase
    }
}
