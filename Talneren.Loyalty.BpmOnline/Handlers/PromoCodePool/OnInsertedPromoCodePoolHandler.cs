/*
 * Publishes a PromoCodePoolCreated event for every inserted promo code pool record, with no
 * filtering. CreateEvent looks up each column's value name in the entity schema and reads the Id,
 * the name and the CanUseManyTimes, IsLimitValidity and IsReferral flags. The record Id goes into
 * both PoolId and RecordId.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.PromoCodePool
{
    [SchemaHandler(typeof(PromoCodePoolModel))]
    public class OnInsertedPromoCodePoolHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedPromoCodePoolHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            // No check runs before the event is built, unlike the promo code handler, so a pool is
            // logged even when its name is empty.
            PromoCodePoolCreatedEvent @event = CreateEvent(entity);
            _eventBus.SaveEvent("PromoCodePoolCreated", @event);
        }

        private PromoCodePoolCreatedEvent CreateEvent(Entity entity)
        {
            string idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string nameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
            // Each flag is read as a bool through the value name the schema reports, not a
            // written-out column name.
            string canUseManyTimesColumnName = entity.Schema.Columns.FindByName("CanUseManyTimes").ColumnValueName;
            string isLimitValidityColumnName = entity.Schema.Columns.FindByName("IsLimitValidity").ColumnValueName;
            string isReferralColumnName = entity.Schema.Columns.FindByName("IsReferral").ColumnValueName;

            PromoCodePoolCreatedEvent @event = new PromoCodePoolCreatedEvent
            { 
                PoolId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                Name = entity.GetTypedColumnValue<string>(nameColumnName),
                CanUseManyTimes = entity.GetTypedColumnValue<bool>(canUseManyTimesColumnName),
                IsLimitValidity = entity.GetTypedColumnValue<bool>(isLimitValidityColumnName),
                IsReferral = entity.GetTypedColumnValue<bool>(isReferralColumnName)
            };
            return @event;
        }
    }
}
