/*
 * Keeps a local ContactEventType table in step with created and updated integration events,
 * writing through the shared IStorage and saving after each change. A create for an id that is
 * already stored is skipped, and an update for an unknown id inserts the record, so either event
 * alone leaves one row holding the event's code and active flag.
 */
using System.Linq;
using Talneren.Loyalty.Core.Application;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.DB.Events;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.ContactEventType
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
            // A repeated create returns here, so a redelivered event never adds a second row with
            // the same id.
            if (_storage.ContactEventType.Any(c => c.Id == @event.RecordId))
                return;
            var type = new DB.Events.ContactEventType(@event.RecordId, @event.Code, @event.IsActive);
            _storage.ContactEventType.Add(type);
            _storage.SaveChanges();
        }
        public void Handle(ContactEventTypeUpdatedEvent @event)
        {
            var type = _storage.ContactEventType.Find(@event.RecordId);
            if (type != null)
            {
                type.Code = @event.Code;
                type.IsActive = @event.IsActive;
                _storage.SaveChanges();
            }
            else
            {
                // An update that arrives before its create still produces the row; a later create
                // for that id then returns at the Any check.
                type = new DB.Events.ContactEventType(@event.RecordId, @event.Code, @event.IsActive);
                _storage.ContactEventType.Add(type);
                _storage.SaveChanges();
            }
        }
    }
}
