/*
 * Adds no fields to IntegrationEvent; the type alone identifies the event.
 */
using Talneren.Common.Events;

namespace Talneren.Loyalty.IntegrationEvents
{
    public class WorkspaceAddedEvent : IntegrationEvent
    {
    }
}
