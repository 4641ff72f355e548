/*
 * Publishes a ContactSegmentCreated event when a contact folder entity is inserted, but only for
 * folders whose FolderType is dynamic or static; folders of any other type publish nothing.
 * OnInserted checks the type first, then CreateEvent reads Id, Name and FolderType from the entity
 * by their schema column value names.
 */
using System;
using Talneren.Loyalty.IntegrationEvents.ContactSegment;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ContactFolder
{
	public class OnInsertedContactFolderHandler : IOnInsertedHandler
	{
		private readonly IEventLog _eventBus;

		public OnInsertedContactFolderHandler(
			IEventLog eventBus)
		{
			_eventBus = eventBus;
		}

		public void OnInserted(Entity entity)
		{
			if (IsSatisfiesFiltering(entity))
			{
				var ev = CreateEvent(entity);
				_eventBus.Publish("ContactSegmentCreated", ev);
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

		private ContactSegmentCreatedEvent CreateEvent(Entity entity)
		{
			var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
			var nameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
			var folderTypeColumnName = entity.Schema.Columns.FindByName("FolderType").ColumnValueName;

			// The new segment is sent with no contact IDs, so membership is not resolved at insert
			// time; AllContacts is true for a dynamic folder and false for a static one.
			return new ContactSegmentCreatedEvent
			{
				SegmentId = entity.GetTypedColumnValue<Guid>(idColumnName),
				Name = entity.GetTypedColumnValue<string>(nameColumnName),
				ContactIds = Array.Empty<Guid>(),
				AllContacts = entity.GetTypedColumnValue<Guid>(folderTypeColumnName) == Constants.FolderType.Dynamic
			};
		}
	}
}
