/*
 * An enum of unsubscribe reasons; NotInterested is value zero, so it is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public enum UnsubscribeReason
    {
        NotInterested,
        TooOften,
        Spam
    }
}
