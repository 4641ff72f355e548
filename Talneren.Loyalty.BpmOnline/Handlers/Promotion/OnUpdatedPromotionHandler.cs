/*
 * Publishes a PromoUpdated event for each updated promotion, carrying the primary column value,
 * the Group column's Guid as PromoGroupId and the Priority as an int. No other columns are read.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Promotion
{
    [SchemaHandler(typeof(PromotionModel))]
    public class OnUpdatedPromotionHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedPromotionHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            // The Group value is sent as read, so an empty Guid reaches the event as an empty
            // Guid. The promotion group handlers, by contrast, turn it into a null parent id.
            string groupColumnName = entity.Schema.Columns.FindByName("Group").ColumnValueName;
            string priorityColumnName = entity.Schema.Columns.FindByName("Priority").ColumnValueName;
            _eventBus.SaveEvent("PromoUpdated", new PromoUpdatedEvent
            {
                RecordId = entity.PrimaryColumnValue,
                PromoGroupId = entity.GetTypedColumnValue<Guid>(groupColumnName),
                Priority = entity.GetTypedColumnValue<int>(priorityColumnName)
            });
        }
    }
}
