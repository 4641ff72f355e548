/*
 * On update of a shop record, maps Id, Code, Name and Description from the entity into a
 * ShopUpdatedEvent and saves it under ShopUpdated.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Shop;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Shop
{
	public class OnUpdatedShopHandler : IOnUpdatedHandler
	{
		private readonly IEventLog _eventBus;

		public OnUpdatedShopHandler(IEventLog eventBus)
		{
			_eventBus = eventBus;
		}

		public void OnUpdated(Entity entity)
		{
			var updatedEvent = CreateEvent(entity);

			_eventBus.SaveEvent("ShopUpdated", updatedEvent);
		}

		private ShopUpdatedEvent CreateEvent(Entity entity)
		{
			// Each value name is looked up in the schema first because GetTypedColumnValue reads
			// by ColumnValueName.
			var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
			var codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
			var nameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
			var descriptionColumnName = entity.Schema.Columns.FindByName("Description").ColumnValueName;
			
			// ShopId and RecordId are both filled from the Id column, so they are always equal in
			// this event.
			return new ShopUpdatedEvent
			{
                ShopId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
			    RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
				Code = entity.GetTypedColumnValue<string>(codeColumnName),
				Name = entity.GetTypedColumnValue<string>(nameColumnName),
				Description = entity.GetTypedColumnValue<string>(descriptionColumnName),
			};
		}
	}
}
