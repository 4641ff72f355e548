/*
 * Lists the period units for bonus charge benefits: months or days.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit
{
    public enum PeriodType
    {
        Months,
        Days
    }
}
