/*
 * Whether an exclusion rule applies per product or to the whole purchase.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public enum ExcludeRuleType
    {
        ByProduct,
        OnPurchase
    }
}
