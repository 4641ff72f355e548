/*
 * Lists subscription types, numbered from zero in the order declared.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public enum SubscriptionType
    {
        Info,
        News,
        Promo,
        Trigger,
        Service
    }
}
