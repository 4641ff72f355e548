/*
 * Records a PromoDeleted event for each deleted promotion, holding only the record's primary
 * column value in RecordId.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Promotion
{
    [SchemaHandler(typeof(PromotionModel))]
    public class OnDeletedPromotionHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        public OnDeletedPromotionHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnDeleted(Entity entity)
        {
            PromoDeletedEvent @event = new PromoDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };
            _eventBus.SaveEvent("PromoDeleted", @event);
        }
    }
}
