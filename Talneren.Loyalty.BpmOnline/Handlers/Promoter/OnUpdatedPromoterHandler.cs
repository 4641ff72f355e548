/*
 * Publishes a PromoterUpdated event each time a promoter record is updated, using the same column
 * reads as on insert. The Id fills PromoterId and RecordId, the login and password text are
 * copied, and the SmrShop Guid becomes ShopId. The event reflects the record's values when the
 * handler runs and is sent whichever columns changed.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.Promoter;
using System;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Promoter
{
    [SchemaHandler(typeof(PromoterModel))]
    public class OnUpdatedPromoterHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedPromoterHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            PromoterUpdatedEvent @event = CreateEvent(entity);
            _eventBus.SaveEvent("PromoterUpdated", @event);
        }

        private PromoterUpdatedEvent CreateEvent(Entity entity)
        {
            string idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string loginColumnName = entity.Schema.Columns.FindByName("Login").ColumnValueName;
            string passwordColumnName = entity.Schema.Columns.FindByName("Password").ColumnValueName;
            string shopIdColumnName = entity.Schema.Columns.FindByName("SmrShop").ColumnValueName;

            PromoterUpdatedEvent @event = new PromoterUpdatedEvent
            {
                PromoterId = entity.GetTypedColumnValue<Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(idColumnName),
                Login = entity.GetTypedColumnValue<string>(loginColumnName),
                Password = entity.GetTypedColumnValue<string>(passwordColumnName),
                ShopId = entity.GetTypedColumnValue<Guid>(shopIdColumnName)
            };
            return @event;
        }
    }
}
