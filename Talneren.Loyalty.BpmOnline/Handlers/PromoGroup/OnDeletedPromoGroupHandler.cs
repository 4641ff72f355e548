/*
 * Records a PromoGroupDeleted event for each deleted promotion group, carrying the record's
 * primary column value as RecordId.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.PromoGroup
{
    [SchemaHandler(typeof(PromotionGroupModel))]
    public class OnDeletedPromoGroupHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        public OnDeletedPromoGroupHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnDeleted(Entity entity)
        {
            PromoGroupDeletedEvent @event = new PromoGroupDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };
            _eventBus.SaveEvent("PromoGroupDeleted", @event);
        }
    }
}
