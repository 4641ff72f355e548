/*
 * Lists subscription statuses, and Subscribed, with value 0, is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public enum SubscriptionStatus
    {
        Subscribed,
        NeedConfirmation,
        Unsubscribed
    }
}
