/*
 * Lists purchase delivery methods, and Pickup, with value 0, is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public enum DeliveryMethod
    {
        Pickup,
        Courier,
        TransportCompany
    }
}
