/*
 * Units for a validity Period; Months is the default value (0).
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonus {
    public enum PeriodType {
        Months,
        Days,
    }
}
