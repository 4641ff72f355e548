/*
 * Publishes a named event as text, and takes all subscriptions at once in a SubscriptionConfig.
 */
namespace Talneren.Common.Events
{
    public interface IEventBus
    {
        bool IsConnected { get; }

        void Publish(string eventName, string body);

        void Subscribe(SubscriptionConfig config);
    }
}
