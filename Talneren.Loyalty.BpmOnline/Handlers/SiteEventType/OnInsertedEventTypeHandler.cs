/*
 * On insert of a site event type record, saves a ContactEventTypeCreated event with the record's
 * Id, Code and IsActive, but only when the record has a code. IsSatisfiesFiltering runs first, and
 * CreateEvent runs only after it passes. A record with a null or empty Code therefore produces no
 * event at all.
 */
using Talneren.Common.Events;
using Terrasoft.Core.Entities;
using Talneren.Loyalty.IntegrationEvents.Contact;

namespace Talneren.Loyalty.BpmOnline.Handlers.SiteEventType
{
	public class OnInsertedEventTypeHandler : IOnInsertedHandler
	{
		private readonly IEventLog _eventBus;

		public OnInsertedEventTypeHandler(IEventLog eventBus)
		{
			_eventBus = eventBus;
		}

		public void OnInserted(Entity entity)
		{
			if (IsSatisfiesFiltering(entity))
			{
				var eventTypeCreatedEvent = CreateEvent(entity);

				_eventBus.SaveEvent("ContactEventTypeCreated", eventTypeCreatedEvent);
			}
		}

		private bool IsSatisfiesFiltering(Entity entity)
		{
			// Ignore event types without code
			var codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
			var codeColumnValue = entity.GetTypedColumnValue<string>(codeColumnName);
			// Only null and empty strings fail this check. A code made only of whitespace still
			// passes.
			return !string.IsNullOrEmpty(codeColumnValue);
		}

		private ContactEventTypeCreatedEvent CreateEvent(Entity entity)
		{
			var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
			var codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
			var isActiveColumnName = entity.Schema.Columns.FindByName("IsActive").ColumnValueName;
			
			return new ContactEventTypeCreatedEvent
			{
				RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
				Code = entity.GetTypedColumnValue<string>(codeColumnName),
				IsActive = entity.GetTypedColumnValue<bool>(isActiveColumnName)
			};
		}
	}
}
