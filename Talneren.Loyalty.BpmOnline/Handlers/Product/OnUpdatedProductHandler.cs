/*
 * Turns an updated product record into a ProductUpdatedEvent saved as "ProductUpdated", skipping
 * products whose code is null or empty. OnUpdated checks IsSatisfiesFiltering before building the
 * event from the Id, Name and Code columns.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Product;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Product
{
    public class OnUpdatedProductHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedProductHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            if (IsSatisfiesFiltering(entity))
            {
                var updateEvent = CreateEvent(entity);
                _eventBus.SaveEvent("ProductUpdated", updateEvent);
            }
        }

        /// <summary>
        /// An update that leaves Code null or empty writes no event, so a product whose code is
        /// cleared stops producing update events.
        /// </summary>
        private bool IsSatisfiesFiltering(Entity entity)
        {
            var codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
            return !string.IsNullOrEmpty(entity.GetTypedColumnValue<string>(codeColumnName));
        }

        private ProductUpdatedEvent CreateEvent(Entity entity)
        {
            var productIdColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var productNameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
            var productCodeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;

            // Id supplies both ProductId and RecordId, and Name and Code are read as strings
            // through the schema columns' value names.
            return new ProductUpdatedEvent
            {
                ProductId = entity.GetTypedColumnValue<System.Guid>(productIdColumnName),
                RecordId = entity.GetTypedColumnValue<System.Guid>(productIdColumnName),
                Name = entity.GetTypedColumnValue<string>(productNameColumnName),
                Code = entity.GetTypedColumnValue<string>(productCodeColumnName)
            };
        }
    }
}
