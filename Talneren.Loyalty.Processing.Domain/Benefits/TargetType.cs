/*
 * Whether a benefit targets the whole purchase or a product segment.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits
{
    public enum TargetType
    {
        ForPurchase,
        ForSegment
    }
}
