/*
 * Single entry point that handles an integration event of any type given as T.
 */
namespace Talneren.Common.Events
{
    public interface IEventHandler
    {
        void Handle<T>(T @event) where T : IntegrationEvent;
    }
}
