/*
 * Exclude rule scopes; ByProduct, value 0, is the default for unset fields.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum ExcludeRuleType
    {
        ByProduct,
        OnPurchase
    }
}
