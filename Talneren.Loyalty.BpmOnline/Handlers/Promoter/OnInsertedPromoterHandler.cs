/*
 * Publishes a PromoterCreated event for each inserted promoter record. CreateEvent resolves the
 * value names of the Id, Login, Password and SmrShop columns through the schema and copies their
 * values into the event. The record Id fills both PromoterId and RecordId, and the SmrShop value
 * becomes ShopId. No filtering is done, so every insert is logged.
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
    public class OnInsertedPromoterHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedPromoterHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            PromoterCreatedEvent @event = CreateEvent(entity);
            _eventBus.SaveEvent("PromoterCreated", @event);
        }

        private PromoterCreatedEvent CreateEvent(Entity entity)
        {
            string idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string loginColumnName = entity.Schema.Columns.FindByName("Login").ColumnValueName;
            string passwordColumnName = entity.Schema.Columns.FindByName("Password").ColumnValueName;
            // The shop column is looked up under the name SmrShop, and its Guid value is sent as
            // ShopId.
            string shopIdColumnName = entity.Schema.Columns.FindByName("SmrShop").ColumnValueName;

            PromoterCreatedEvent @event = new PromoterCreatedEvent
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
