/*
 * Records a PurchaseDeleted event for every deleted purchase. CreateEvent builds it from the
 * entity's primary column value alone, and OnDeleted saves it under the name PurchaseDeleted.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Purchase
{
    [SchemaHandler(typeof(PurchaseModel))]
    public class OnDeletedPurchaseHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        public OnDeletedPurchaseHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnDeleted(Entity entity)
        {
            PurchaseDeletedEvent @event = CreateEvent(entity);
            _eventBus.SaveEvent("PurchaseDeleted", @event);
        }
        
        private PurchaseDeletedEvent CreateEvent(Entity entity)
        {
            PurchaseDeletedEvent @event = new PurchaseDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };

            return @event;
        }
    }
}
