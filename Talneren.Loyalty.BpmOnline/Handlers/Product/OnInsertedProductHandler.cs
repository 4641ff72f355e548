/*
 * Turns an inserted product record into a ProductCreatedEvent saved as "ProductCreated", but only
 * when the product has a non-empty code. OnInserted checks IsSatisfiesFiltering before building
 * the event from the Id, Name and Code columns.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Product;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Product
{
    public class OnInsertedProductHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedProductHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            if (IsSatisfiesFiltering(entity))
            {
                var createdEvent = CreateEvent(entity);
                _eventBus.SaveEvent("ProductCreated", createdEvent);
            }
        }

        /// <summary>
        /// Products inserted with a null or empty Code are skipped entirely, so no event is written
        /// for them.
        /// </summary>
        private bool IsSatisfiesFiltering(Entity entity)
        {
            var codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
            return !string.IsNullOrEmpty(entity.GetTypedColumnValue<string>(codeColumnName));
        }

        private ProductCreatedEvent CreateEvent(Entity entity)
        {
            var productIdColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var productNameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
            var productCodeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;

            // Id supplies both ProductId and RecordId, and Name and Code are copied as strings
            // read through the schema columns' value names.
            return new ProductCreatedEvent
            {
                ProductId = entity.GetTypedColumnValue<System.Guid>(productIdColumnName),
                RecordId = entity.GetTypedColumnValue<System.Guid>(productIdColumnName),
                Name = entity.GetTypedColumnValue<string>(productNameColumnName),
                Code = entity.GetTypedColumnValue<string>(productCodeColumnName)
            };
        }
    }
}
