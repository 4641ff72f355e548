/*
 * Units for Period; Month is an alias of Months, both equal to 0.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public enum PeriodType
    {
        Months,
        Days,
        Month = Months
    }
}
