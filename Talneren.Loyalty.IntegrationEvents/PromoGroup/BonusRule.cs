/*
 * Lists the bonus rules for promo groups, and Sum is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.PromoGroup
{
    public enum BonusRule
    {
        Sum,
        MaximumProfit,
        Exclude
    }
}
