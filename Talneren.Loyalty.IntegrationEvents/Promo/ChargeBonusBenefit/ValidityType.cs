/*
 * Lists validity kinds for bonus charge benefits, and Date is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit
{
    public enum ValidityType
    {
        Date,
        Period,
        Empty
    }
}
