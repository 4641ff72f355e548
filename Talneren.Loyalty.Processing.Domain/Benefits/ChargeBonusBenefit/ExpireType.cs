/*
 * How a charged bonus expires: on a date, after a period, or never.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public enum ExpireType
    {
        Date,
        Period,
        NoExpire
    }
}
