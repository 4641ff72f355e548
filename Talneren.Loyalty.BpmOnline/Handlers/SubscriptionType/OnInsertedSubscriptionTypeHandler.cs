/*
 * On insert of a subscription type record, saves a SubscriptionTypeCreated event carrying the
 * record's Id as RecordId and its Code, both read through the schema's value names. No filtering
 * is done, so records with an empty code are still published.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.SubscriptionType;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.SubscriptionType
{
    public class OnInsertedSubscriptionTypeHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedSubscriptionTypeHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            var subscriptionTypeCreatedEvent = CreateEvent(entity);

            _eventBus.SaveEvent("SubscriptionTypeCreated", subscriptionTypeCreatedEvent);
        }

        private SubscriptionTypeCreatedEvent CreateEvent(Entity entity)
        {
            // Id is read as an ordinary column here rather than through PrimaryColumnValue.
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;

            return new SubscriptionTypeCreatedEvent
            {
                RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                Code = entity.GetTypedColumnValue<string>(codeColumnName)
            };
        }
    }
}
