/*
 * Whenever a subscription row is inserted, reloads every subscription of that row's contact from
 * ISubscriptionStorage and saves them as one ContactSubscriptionsUpdated event. The event carries
 * the contact's full current list rather than the inserted row. The handler serves two schemas:
 * SmrSubscription keeps the contact in SmrContact, and any other schema keeps it in Contact.
 */
using System.Collections.Generic;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.Subscription;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Subscription
{
    public class OnInsertedSubscriptionHandler : IOnInsertedHandler
    {
        private readonly ISubscriptionStorage _subscriptionStorage;
        private readonly IEventLog _eventBus;

        public OnInsertedSubscriptionHandler(IEventLog eventBus, ISubscriptionStorage subscriptionStorage)
        {
            _subscriptionStorage = subscriptionStorage;
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            var contactColumnName = entity.Schema.Name == "SmrSubscription"
                ? entity.Schema.Columns.FindByName("SmrContact").ColumnValueName
                : entity.Schema.Columns.FindByName("Contact").ColumnValueName;

            var contactId = entity.GetTypedColumnValue<System.Guid>(contactColumnName);
            // Load runs only after the contact Id is known and is called once per insert.
            var subscriptions = _subscriptionStorage.Load(contactId);
            var updatedEvent = CreateEvent(contactId, subscriptions);

            _eventBus.SaveEvent("ContactSubscriptionsUpdated", updatedEvent);
        }

        /// <summary>
        /// ContactId and RecordId are both set to the contact Id, not the subscription row Id, so
        /// all events for one contact share the same key.
        /// </summary>
        private ContactSubscriptionsUpdatedEvent CreateEvent(System.Guid contactId, List<SubscriptionDto> subscriptions)
        {
            return new ContactSubscriptionsUpdatedEvent
            {
                ContactId = contactId,
                RecordId = contactId,
                Subscriptions = subscriptions
            };
        }
    }
}
