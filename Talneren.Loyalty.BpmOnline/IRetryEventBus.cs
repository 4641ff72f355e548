/*
 * Event bus that is also a connection and can retry error events.
 */
using Talneren.Common;
using Talneren.Common.Events;

namespace Talneren.Loyalty.BpmOnline
{
    public interface IRetryEventBus : IEventBus, IConnection
    {
        void RetryErrorEvents();
    }
}
