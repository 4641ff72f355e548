/*
 * Mirrors subscription types from integration events into local storage, keyed by RecordId. A
 * create is dropped when that id already exists, and an update either changes the stored code or,
 * when the id is unknown, inserts a new type.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.SubscriptionType;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.SubscriptionType
{
    public class SubscriptionTypeEventHandler :
        IIntegrationEventHandler<SubscriptionTypeCreatedEvent>,
        IIntegrationEventHandler<SubscriptionTypeUpdatedEvent>
    {
        private readonly IStorage _storage;

        public SubscriptionTypeEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(SubscriptionTypeCreatedEvent @event)
        {
            // Makes a repeated create harmless: the first stored code wins.
            if (_storage.SubscriptionType.Any(c => c.Id == @event.RecordId))
            {
                return;
            }
            
            var sub = new Domain.Subscriptions.SubscriptionType(@event.RecordId, @event.Code);
           
            _storage.SubscriptionType.Add(sub);
            _storage.SaveChanges();
        }

        public void Handle(SubscriptionTypeUpdatedEvent @event)
        {
            var sub = _storage.SubscriptionType.Find(@event.RecordId);
            if (sub != null)
            {
                sub.Code = @event.Code;
                _storage.SaveChanges();
                return;
            }
            
            // Update doubles as insert, so the outcome is the same whichever of the two events
            // arrives first.
            sub = new Domain.Subscriptions.SubscriptionType(@event.RecordId, @event.Code);
           
            _storage.SubscriptionType.Add(sub);
            _storage.SaveChanges();
        }
    }
}
