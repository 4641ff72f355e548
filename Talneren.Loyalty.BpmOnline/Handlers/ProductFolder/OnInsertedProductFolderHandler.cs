/*
 * Publishes a ProductSegmentCreated event when a product folder entity is inserted, but only for
 * folders whose FolderType is dynamic or static; folders of any other type publish nothing.
 * OnInserted checks the type first, then CreateEvent reads Id, Name and FolderType from the entity
 * by their schema column value names.
 */
using System;
using Talneren.Loyalty.IntegrationEvents.ProductSegment;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ProductFolder
{
	public class OnInsertedProductFolderHandler : IOnInsertedHandler
	{
		private readonly IEventLog _eventBus;

		public OnInsertedProductFolderHandler(
			IEventLog eventBus)
		{
			_eventBus = eventBus;
		}

		public void OnInserted(Entity entity)
		{
			if (IsSatisfiesFiltering(entity))
			{
				var ev = CreateEvent(entity);
				_eventBus.Publish("ProductSegmentCreated", ev);
			}
		}

		private bool IsSatisfiesFiltering(Entity entity)
		{
			var folderTypeColumnName = entity.Schema.Columns.FindByName("FolderType").ColumnValueName;
			var folderType = entity.GetTypedColumnValue<Guid>(folderTypeColumnName);
			if (folderType == Constants.FolderType.Dynamic || folderType == Constants.FolderType.Static)
			{
				return true;
			}

			return false;
		}

		private ProductSegmentCreatedEvent CreateEvent(Entity entity)
		{
			var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
			var nameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
			var folderTypeColumnName = entity.Schema.Columns.FindByName("FolderType").ColumnValueName;

			// The new segment is sent with no product IDs, so membership is not resolved at insert
			// time; AllProducts is true for a dynamic folder and false for a static one.
			return new ProductSegmentCreatedEvent
			{
				SegmentId = entity.GetTypedColumnValue<Guid>(idColumnName),
				Name = entity.GetTypedColumnValue<string>(nameColumnName),
				ProductIds = Array.Empty<Guid>(),
				AllProducts = entity.GetTypedColumnValue<Guid>(folderTypeColumnName) == Constants.FolderType.Dynamic
			};
		}
	}
}
