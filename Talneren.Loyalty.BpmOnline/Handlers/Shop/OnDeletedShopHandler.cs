/*
 * On delete of a shop record, saves a ShopDeleted event whose only payload is the record's primary
 * key, stored as RecordId. CreateEvent reads no other column from the entity.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Shop;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Shop
{
    public class OnDeletedShopHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        public OnDeletedShopHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnDeleted(Entity entity)
        {
            var deletedEvent = CreateEvent(entity);

            _eventBus.SaveEvent("ShopDeleted", deletedEvent);
        }

        private ShopDeletedEvent CreateEvent(Entity entity)
        {
            return new ShopDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };
        }
    }
}
