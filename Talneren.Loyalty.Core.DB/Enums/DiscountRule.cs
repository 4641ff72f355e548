/*
 * Discount rule values; OneByOne, value 0, is the default for unset fields.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum DiscountRule
    {
        OneByOne,
        Sum,
        MaximumProfit,
        Exclude,
        
    }
}
