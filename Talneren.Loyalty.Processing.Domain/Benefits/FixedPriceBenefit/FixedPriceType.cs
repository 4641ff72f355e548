/*
 * Fixed price source: a constant value or a price list.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.FixedPriceBenefit
{
    public enum FixedPriceType
    {
        Const = 0,
        FromPriceList = 1
    }
}
