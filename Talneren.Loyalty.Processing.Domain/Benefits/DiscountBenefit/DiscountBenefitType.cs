/*
 * Lists the three kinds a discount benefit can take.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit
{
    public enum DiscountBenefitType
    {
        OnPurchase,
        OnSegment,
        OnMforN
    }
}
