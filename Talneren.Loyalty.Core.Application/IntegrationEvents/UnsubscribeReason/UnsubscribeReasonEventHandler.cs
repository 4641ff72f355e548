/*
 * Keeps unsubscribe reasons in storage in step with create and update events. Both handlers take
 * the id from RecordId and fall back to UnsubscribeReasonId when RecordId is Guid.Empty, so events
 * that fill either field reach the same row. A create for an existing id is ignored, an update for
 * a missing id inserts the reason, and every path saves at once.
 */
using System;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.UnsubscribeReason;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.UnsubscribeReason
{
    public class UnsubscribeReasonEventHandler : IIntegrationEventHandler<UnsubscribeReasonCreatedEvent>,
        IIntegrationEventHandler<UnsubscribeReasonUpdatedEvent>
    {
        private readonly IStorage _storage;

        public UnsubscribeReasonEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Обработка события по созданию причины отписки
        /// </summary>
        public void Handle(UnsubscribeReasonCreatedEvent @event)
        {
            var idUnsubscribeReason = @event.RecordId != Guid.Empty
                ? @event.RecordId
                : @event.UnsubscribeReasonId;

            // Skipping an id that already exists makes a replayed create event a no-op.
            if (_storage.UnsubscribeReason.Any(c => c.Id == idUnsubscribeReason))
                return;
            
            var unsubscribeReason = new DB.Model.UnsubscribeReason(idUnsubscribeReason, @event.Code);
            
            _storage.UnsubscribeReason.Add(unsubscribeReason);
            _storage.SaveChanges();
        }


        /// <summary>
        /// Changes only the code of an existing reason; otherwise it falls through and creates the
        /// reason with the same id and code.
        /// </summary>
        public void Handle(UnsubscribeReasonUpdatedEvent @event)
        {
            var idUnsubscribeReason = @event.RecordId != Guid.Empty
                ? @event.RecordId
                : @event.UnsubscribeReasonId;
            
            var unsubscribeReason = _storage.UnsubscribeReason.Find(idUnsubscribeReason);
            
            if (unsubscribeReason != null)
            {
                unsubscribeReason.Code = @event.Code;
                _storage.SaveChanges();
                return;
            }
            
            unsubscribeReason = new DB.Model.UnsubscribeReason(idUnsubscribeReason, @event.Code);

            _storage.UnsubscribeReason.Add(unsubscribeReason);
            _storage.SaveChanges();
        }
    }
}
