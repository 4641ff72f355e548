/*
 * Lists amount kinds, and Absolute aliases Const, so both have value 1.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public enum AmountType
    {
        Percent,
        Const,
        Absolute = Const
    }
}
