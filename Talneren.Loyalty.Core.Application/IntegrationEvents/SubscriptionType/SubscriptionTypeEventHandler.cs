/*
 * Keeps subscription types in storage in step with create and update events, keyed by the event's
 * RecordId. A create for an id already present does nothing, and an update for an unknown id
 * creates the record, so either event leaves one record holding the event's code. Each handler
 * saves right after its change.
 */
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.SubscriptionType;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.SubscriptionType
{
    public class SubscriptionTypeEventHandler : IIntegrationEventHandler<SubscriptionTypeCreatedEvent>,
        IIntegrationEventHandler<SubscriptionTypeUpdatedEvent>
    {
        private readonly IStorage _storage;

        public SubscriptionTypeEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Обработка события по созданию типа подписки
        /// </summary>
        public void Handle(SubscriptionTypeCreatedEvent @event)
        {
            // Checking first keeps a repeated create event from adding a second row with the same
            // id.
            if (_storage.SubscriptionType.Any(c => c.Id == @event.RecordId))
                return;

            var subscriptionType = new DB.Model.SubscriptionType(@event.RecordId, @event.Code);
            
            _storage.SubscriptionType.Add(subscriptionType);
            
            _storage.SaveChanges();
        }


        /// <summary>
        /// Overwrites only the code; a missing record is inserted rather than reported.
        /// </summary>
        public void Handle(SubscriptionTypeUpdatedEvent @event)
        {
            var subscriptionType = _storage.SubscriptionType.Find(@event.RecordId);
            
            if (subscriptionType != null)
            {
                subscriptionType.Code = @event.Code;
                _storage.SaveChanges();
                return;
            }
            
            subscriptionType = new DB.Model.SubscriptionType(@event.RecordId, @event.Code);

            _storage.SubscriptionType.Add(subscriptionType);
            _storage.SaveChanges();
        }
    }
}
