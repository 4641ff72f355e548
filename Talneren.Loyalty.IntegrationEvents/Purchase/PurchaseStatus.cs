/*
 * Lists purchase statuses, and New, with value 0, is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public enum PurchaseStatus
    {
        New,
        PartiallyPaid,
        Completed,
        Canceled
    }
}
