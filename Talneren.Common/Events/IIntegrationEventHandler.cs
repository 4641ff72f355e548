namespace Talneren.Common.Events
{
    /// <summary>
    /// Handles one event type; contravariant, so a handler of a base event also fits derived
    /// events.
    /// </summary>
    public interface IIntegrationEventHandler<in T> where T : IntegrationEvent
    {
        void Handle(T @event);
    }
}
