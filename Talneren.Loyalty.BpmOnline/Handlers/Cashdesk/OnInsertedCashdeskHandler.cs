/*
 * Turns every inserted cash desk record into a CashdeskCreatedEvent and saves it to the event log
 * as "CashdeskCreated". Unlike the card and product handlers, there is no filter, so a record with
 * an empty code is logged too.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Cashdesk;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Cashdesk
{
    public class OnInsertedCashdeskHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedCashdeskHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            var createdEvent = CreateEvent(entity);
            _eventBus.SaveEvent("CashdeskCreated", createdEvent);
        }

        private CashdeskCreatedEvent CreateEvent(Entity entity)
        {
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var codeColumnName = entity.Schema.Columns.FindByName(nameof(CashdeskCreatedEvent.Code)).ColumnValueName;

            // The Id column supplies both CashdeskId and RecordId, and Code is copied as a string
            // that may be null or empty.
            var cashdeskCreatedEvent = new CashdeskCreatedEvent
            {
                CashdeskId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                Code = entity.GetTypedColumnValue<string>(codeColumnName),
            };

            return cashdeskCreatedEvent;
        }
    }
}
