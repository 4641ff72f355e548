/*
 * Declares the contract for passing an integration event to the handler for its type.
 */
using Talneren.Common.Events;

namespace Talneren.Common.WebApi.IntegrationEvents
{
    public interface IEventHandler
    {
        void Handle<T>(T @event) where T : IntegrationEvent;
    }
}
