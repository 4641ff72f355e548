/*
 * Lists the date kinds for bonus charge benefits: purchase or shipment.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit
{
    public enum DateType
    {
        Purchase,
        Shipment
    }
}
