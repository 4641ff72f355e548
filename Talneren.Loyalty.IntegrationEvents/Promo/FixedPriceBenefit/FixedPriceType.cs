/*
 * Lists fixed price kinds: a constant or one taken from a price list.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.FixedPriceBenefit
{
    public enum FixedPriceType
    {
        Const,
        FromPriceList
    }
}
