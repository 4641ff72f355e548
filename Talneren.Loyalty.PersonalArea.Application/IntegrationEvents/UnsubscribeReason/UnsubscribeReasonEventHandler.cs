/*
 * Mirrors unsubscribe reasons from integration events into local storage. Both handlers pick the
 * id the same way, using RecordId unless it is Guid.Empty and UnsubscribeReasonId otherwise. A
 * create is ignored when the id exists, while an update changes the code or inserts the reason if
 * it is missing.
 */
using System;
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.UnsubscribeReason;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.UnsubscribeReason
{
    public class UnsubscribeReasonEventHandler :
        IIntegrationEventHandler<UnsubscribeReasonCreatedEvent>,
        IIntegrationEventHandler<UnsubscribeReasonUpdatedEvent>
    {
        private readonly IStorage _storage;

        public UnsubscribeReasonEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(UnsubscribeReasonCreatedEvent @event)
        {
            // Example: an event with an empty RecordId and UnsubscribeReasonId set is stored under
            // UnsubscribeReasonId.
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.UnsubscribeReasonId;

            if (_storage.UnsubscribeReason.Any(c => c.Id == id))
            {
                return;
            }
            
            var unsubscribeReason = new Domain.Subscriptions.UnsubscribeReason(id, @event.Code);
           
            _storage.UnsubscribeReason.Add(unsubscribeReason);
            _storage.SaveChanges();
        }

        public void Handle(UnsubscribeReasonUpdatedEvent @event)
        {
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.UnsubscribeReasonId;

            var unsubscribeReason = _storage.UnsubscribeReason.Find(id);
            if (unsubscribeReason != null)
            {
                unsubscribeReason.Code = @event.Code;
                _storage.SaveChanges();
                return;
            }
            
            // Falling through to an insert means an update seen before its create still produces
            // the record.
            unsubscribeReason = new Domain.Subscriptions.UnsubscribeReason(id, @event.Code);
           
            _storage.UnsubscribeReason.Add(unsubscribeReason);
            _storage.SaveChanges();
        }
    }
}
