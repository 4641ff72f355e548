/*
 * On update of a subscription type record, saves a SubscriptionTypeUpdated event carrying the
 * record's Id as RecordId and its Code, both read through the schema's value names. No filtering
 * is done, so records with an empty code are still published.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.SubscriptionType;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.SubscriptionType
{
    public class OnUpdatedSubscriptionTypeHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedSubscriptionTypeHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            var subscriptionTypeUpdatedEvent = CreateEvent(entity);

            _eventBus.SaveEvent("SubscriptionTypeUpdated", subscriptionTypeUpdatedEvent);
        }

        private SubscriptionTypeUpdatedEvent CreateEvent(Entity entity)
        {
            // Id is read as an ordinary column here rather than through PrimaryColumnValue.
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;

            return new SubscriptionTypeUpdatedEvent
            {
                RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                Code = entity.GetTypedColumnValue<string>(codeColumnName)
            };
        }
    }
}
