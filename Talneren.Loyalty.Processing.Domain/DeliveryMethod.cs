/*
 * Delivery options: pickup, courier or transport company.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public enum DeliveryMethod
    {
        Pickup = 0,
        Courier = 1,
        TransportCompany = 2
    }
}
