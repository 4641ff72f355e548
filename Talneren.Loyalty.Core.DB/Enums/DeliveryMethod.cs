/*
 * Delivery methods; Purchase uses Pickup when none is given.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum DeliveryMethod
    {
        Pickup,
        Courier,
        TransportCompany
    }
}
