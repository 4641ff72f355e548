/*
 * Subscription states; Subscribed, value 0, is the default for unset fields.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum SubscriptionStatus
    {
        Subscribed,
        NeedConfirmation,
        Unsubscribed
    }
}
