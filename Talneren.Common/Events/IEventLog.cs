using System.Collections.Generic;

namespace Talneren.Common.Events
{
    /// <summary>
    /// Stores integration events under a name, lists them back as log items, and deletes one by its
    /// numeric Id.
    /// </summary>
    public interface IEventLog
    {
        void SaveEvent<T>(string eventName, T @event) where T : IntegrationEvent;

        IList<EventLogItem> GetEvents();

        void DeleteEvent(long logItemId);
    }
}
