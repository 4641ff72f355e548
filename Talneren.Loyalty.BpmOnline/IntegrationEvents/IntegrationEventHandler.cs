using System;
using Common.Logging;
using Newtonsoft.Json;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents
{
    /// <summary>
    /// Hands an event to its IIntegrationEventHandler from the package's container. An entity event whose handling
    /// fails goes to the error log, and so do later events of the same record while it has one there, to keep their order.
    /// </summary>
    public class IntegrationEventHandler : IEventHandler
    {
        private readonly IEventErrorLog _eventErrorLog;
        private readonly ILog _logger = LogManager.GetLogger("Loyalty");

        public IntegrationEventHandler(IEventErrorLog eventErrorLog)
        {
            _eventErrorLog = eventErrorLog;
        }

        public void Handle<T>(T @event) where T : IntegrationEvent
        {
            var entityEvent = @event as EntityIntegrationEvent;
            // While a record has entries in the error log, every new event for it is logged
            // instead of handled, so it is never applied ahead of older failed events.
            if (entityEvent != null && _eventErrorLog.GetErrorEvents(entityEvent.RecordId).Count > 0)
            {
                _eventErrorLog.Save(entityEvent);
                return;
            }
            try
            {
                Startup.ServiceProvider.GetInstance<IIntegrationEventHandler<T>>().Handle(@event);
            }
            catch (Exception e)
            {
                _logger.Error($"{typeof(T).Name} handling error", e);
                // Only entity events can go to the error log; any other failure is rethrown to the
                // caller.
                if (entityEvent == null) throw;
                _eventErrorLog.Save(entityEvent);
            }
        }

        /// <summary>
        /// Replays a logged entry through the generic Handle. If the entry's own row is still in
        /// the log, GetErrorEvents finds it, and the event is logged again instead of handled.
        /// </summary>
        internal void Handle(EventDto @event)
        {
            var type = Type.GetType(@event.Type);
            var body = JsonConvert.DeserializeObject(@event.Body, type);
            typeof(IntegrationEventHandler).GetMethod(nameof(Handle)).MakeGenericMethod(type).Invoke(this, new[] { body });
        }
    }
}
