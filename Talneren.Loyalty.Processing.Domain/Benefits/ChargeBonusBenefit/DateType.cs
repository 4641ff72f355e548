/*
 * Reference date for bonus timing; PaymentDate is an alias of Purchase.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public enum DateType
    {
        Purchase,
        Shipment,
        PaymentDate = Purchase
    }
}
