/*
 * Keeps the local ContactEventType table in step with created and updated integration events,
 * keyed directly by the event's RecordId. The created handler inserts only when no row with that
 * id exists, so a repeated created event changes nothing. The updated handler works as an upsert:
 * it overwrites Code and IsActive on an existing row, or inserts a row when none is stored.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Domain.ContactEvents;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.ContactEventType
{
    public class ContactEventTypeEventHandler : IIntegrationEventHandler<ContactEventTypeCreatedEvent>,
                                                IIntegrationEventHandler<ContactEventTypeUpdatedEvent>
    {
        private readonly IStorage _storage;

        public ContactEventTypeEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ContactEventTypeCreatedEvent @event)
        {
            var typeExists = _storage.ContactEventType.Any(c => c.Id == @event.RecordId);
            if (typeExists)
            {
                return;
            }

            var type = new Domain.ContactEvents.ContactEventType(@event.RecordId, @event.Code, @event.IsActive);
            _storage.ContactEventType.Add(type);
            _storage.SaveChanges();
        }

        public void Handle(ContactEventTypeUpdatedEvent @event)
        {
            var type = _storage.ContactEventType.Find(@event.RecordId);
            if (type is not null)
            {
                type.Code = @event.Code;
                type.IsActive = @event.IsActive;

                _storage.SaveChanges();
            }
            else
            {
                // An update for an id that is not yet stored creates the row from the update's
                // values, so a missed or late created event still leaves the type present.
                type = new Domain.ContactEvents.ContactEventType(@event.RecordId, @event.Code, @event.IsActive);
                _storage.ContactEventType.Add(type);
                _storage.SaveChanges();
            }
        }
    }
}
