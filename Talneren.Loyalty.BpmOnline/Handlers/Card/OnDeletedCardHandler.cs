/*
 * When a card record is deleted, builds a CardDeletedEvent that carries only the record's primary
 * key value and saves it to the event log as "CardDeleted". OnDeleted calls CreateEvent and then
 * SaveEvent, with no filtering.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Card;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Card
{
    public class OnDeletedCardHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        public OnDeletedCardHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnDeleted(Entity entity)
        {
            var deletedEvent = CreateEvent(entity);
            _eventBus.SaveEvent("CardDeleted", deletedEvent);
        }

        private CardDeletedEvent CreateEvent(Entity entity)
        {
            var @event = new CardDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };
            return @event;
        }
    }
}
