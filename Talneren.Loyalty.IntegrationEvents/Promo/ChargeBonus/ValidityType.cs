/*
 * Validity kinds; Date is the default (0), so an unset ValidityType reads as Date, not Empty.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonus {
    public enum ValidityType {
        Date,
        Period,
        Empty,
    }
}
