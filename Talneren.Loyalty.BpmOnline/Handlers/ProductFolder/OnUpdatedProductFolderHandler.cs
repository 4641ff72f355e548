/*
 * Publishes a ProductSegmentUpdated event for an updated product folder of dynamic or static type,
 * carrying the folder's current member product IDs. OnUpdated filters on FolderType, then
 * CreateEvent reads Id and Name and asks the injected IGetIdsInFolderService for the members. The
 * insert handler sends an empty list, but here membership is resolved on each call, so each call
 * may query the database.
 */
using System;
using Talneren.Loyalty.BpmOnline.Services;
using Talneren.Loyalty.IntegrationEvents.ProductSegment;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ProductFolder
{
	public class OnUpdatedProductFolderHandler : IOnUpdatedHandler
	{
		private readonly IEventLog _eventBus;
		private readonly IGetIdsInFolderService _getIdsInFolder;

		public OnUpdatedProductFolderHandler(
			IEventLog eventBus,
			IGetIdsInFolderService getIdsInFolder)
		{
			_eventBus = eventBus;
			_getIdsInFolder = getIdsInFolder;
		}

		public void OnUpdated(Entity entity)
		{
			if (IsSatisfiesFiltering(entity))
			{
				var ev = CreateEvent(entity);
				_eventBus.Publish("ProductSegmentUpdated", ev);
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

		private ProductSegmentUpdatedEvent CreateEvent(Entity entity)
		{
			var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
			var nameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;

			var segmentId = entity.GetTypedColumnValue<Guid>(idColumnName);
			var name = entity.GetTypedColumnValue<string>(nameColumnName);
			// The schema name "Product" makes a static folder read from ProductInFolder rows. Ids
			// and All are copied unchanged from the service result.
			var idsInFolder = _getIdsInFolder.GetIdsInFolder(entity, "Product");
			return new ProductSegmentUpdatedEvent
			{
				SegmentId = segmentId,
				Name = name,
				ProductIds = idsInFolder.Ids,
				AllProducts = idsInFolder.All
			};
		}
	}
}
