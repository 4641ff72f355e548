/*
 * Publishes a PromoCodePoolUpdated event each time a promo code pool record is updated. The event
 * is filled from the record as it stands when the handler runs: the Id as PoolId and RecordId, the
 * name, and the CanUseManyTimes and IsLimitValidity flags. Each value is read through the value
 * name the schema gives for its column.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.PromoCodePool
{
    [SchemaHandler(typeof(PromoCodePoolModel))]
    public class OnUpdatedPromoCodePoolHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedPromoCodePoolHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            // Every update produces an event, whichever columns changed, because no comparison
            // with earlier values is made.
            PromoCodePoolUpdatedEvent @event = CreateEvent(entity);
            _eventBus.SaveEvent("PromoCodePoolUpdated", @event);
        }

        private PromoCodePoolUpdatedEvent CreateEvent(Entity entity)
        {
            string idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string nameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
            string canUseManyTimesColumnName = entity.Schema.Columns.FindByName("CanUseManyTimes").ColumnValueName;
            string isLimitValidityColumnName = entity.Schema.Columns.FindByName("IsLimitValidity").ColumnValueName;

            PromoCodePoolUpdatedEvent @event = new PromoCodePoolUpdatedEvent
            {
                PoolId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                Name = entity.GetTypedColumnValue<string>(nameColumnName),
                CanUseManyTimes = entity.GetTypedColumnValue<bool>(canUseManyTimesColumnName),
                IsLimitValidity = entity.GetTypedColumnValue<bool>(isLimitValidityColumnName)
            };
            return @event;
        }
    }
}
