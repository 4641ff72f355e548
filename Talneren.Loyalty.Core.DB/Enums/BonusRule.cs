/*
 * Bonus rule values; Sum is 0, the default for unset fields.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum BonusRule
    {
        Sum,
        MaximumProfit,
        Exclude,
        
    }
}
