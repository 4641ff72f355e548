/*
 * When a contact record is deleted, builds a ContactDeletedEvent that holds only the record's
 * primary key value and saves it as "ContactDeleted". The contact's other columns are not read, so
 * the event identifies the record and nothing else.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Contact
{
    public class OnDeletedContactHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        public OnDeletedContactHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnDeleted(Entity entity)
        {
            var deletedEvent = CreateEvent(entity);
            _eventBus.SaveEvent("ContactDeleted", deletedEvent);
        }

        private ContactDeletedEvent CreateEvent(Entity entity)
        {
            var @event = new ContactDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };
            return @event;
        }
    }
}
