/*
 * Lists promo target kinds: for a purchase or for a segment.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public enum TargetType
    {
        ForPurchase,
        ForSegment
    }
}
