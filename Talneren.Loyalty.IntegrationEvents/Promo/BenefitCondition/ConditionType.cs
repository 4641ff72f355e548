/*
 * Names the three condition kinds, one for each condition class, and each class writes its own
 * kind into Type in its constructor.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.BenefitCondition {
    public enum ConditionType {
        IfTotalAmountInRange,
        OnProductSegment,
        IfExistProductInSegment,
    }
}
