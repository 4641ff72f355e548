using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.IntegrationEvents;

namespace Talneren.Loyalty.BpmOnline
{
    /// <summary>The event bus plus a replay of the events whose handling failed (kept by IEventErrorLog).</summary>
    public class RetryEventBus : IRetryEventBus
    {
        private readonly IEventBus _eventBus;
        private readonly IEventErrorLog _eventErrorLog;
        private readonly IntegrationEventHandler _eventHandler;

        public RetryEventBus(IEventBus eventBus, IEventErrorLog eventErrorLog, IEventHandler eventHandler)
        {
            _eventBus = eventBus;
            _eventErrorLog = eventErrorLog;
            // Throws InvalidCastException unless the registered IEventHandler is an
            // IntegrationEventHandler.
            _eventHandler = (IntegrationEventHandler)eventHandler;
        }

        public bool IsConnected => _eventBus.IsConnected;

        public void Publish(string eventName, string body) => _eventBus.Publish(eventName, body);

        public void Subscribe(SubscriptionConfig config) => _eventBus.Subscribe(config);

        public void RetryErrorEvents()
        {
            // The whole log is taken out first: an event still logged for its record would send the others back to the log.
            var events = _eventErrorLog.GetAllErrorEvents();
            foreach (var @event in events)
            {
                _eventErrorLog.Delete(@event);
            }
            foreach (var @event in events)
            {
                // Each event is handled from the snapshot and is no longer in the log while it is
                // replayed.
                _eventHandler.Handle(@event);
            }
        }
    }
}
