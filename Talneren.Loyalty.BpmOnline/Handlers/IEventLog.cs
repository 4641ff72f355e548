/*
 * Contract for publishing a named integration event, optionally with a database executor.
 */
using Talneren.Common.Events;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Handlers
{
    public interface IEventLog
    {
        void Publish(string eventName, IntegrationEvent @event, DBExecutor dBExecutor = null);
    }
}
