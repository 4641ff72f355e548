namespace Talneren.Loyalty.IntegrationEvents.Promo.DiscountBenefit
{
    /// <summary>
    /// Values are explicit, so a new member needs its own number; OnPurchase is 0, the default when
    /// unset.
    /// </summary>
    public enum DiscountBenefitType
    {
        /// <summary>
        /// Applies to the entire invoice amount
        /// </summary>
        OnPurchase = 0,

        /// <summary>
        /// applies to the specified section in the output
        /// </summary>
        OnSegment = 1,

        /// <summary>
        /// That is a bonus if X products in an invoice of segment A are used and one of the Y products of the same segment A is purchased
        /// </summary>
        OnMforN = 2
    }
}
