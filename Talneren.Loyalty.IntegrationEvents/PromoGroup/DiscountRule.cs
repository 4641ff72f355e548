/*
 * Lists the discount rules for promo groups, and OneByOne is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.PromoGroup
{
    public enum DiscountRule
    {
        OneByOne,
        Sum,
        MaximumProfit,
        Exclude
    }
}
