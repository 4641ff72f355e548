/*
 * Whether a benefit amount is a percentage or a constant value.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits
{
    public enum AmountType
    {
        Percent,
        Const
    }
}
