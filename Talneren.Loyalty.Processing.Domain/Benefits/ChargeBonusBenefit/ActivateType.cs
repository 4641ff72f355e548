/*
 * When a charged bonus becomes active: on a date, after a period, or now.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public enum ActivateType
    {
        Date,
        Period,
        Now,
    }
}
