/*
 * Turns every updated cash desk record into a CashdeskUpdatedEvent and saves it to the event log
 * as "CashdeskUpdated". No filter runs first, so each update produces an event whatever the code
 * holds.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Cashdesk;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Cashdesk
{
    public class OnUpdatedCashdeskHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedCashdeskHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            var updatedEvent = CreateEvent(entity);
            _eventBus.SaveEvent("CashdeskUpdated", updatedEvent);
        }

        private CashdeskUpdatedEvent CreateEvent(Entity entity)
        {
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var codeColumnName = entity.Schema.Columns.FindByName(nameof(CashdeskUpdatedEvent.Code)).ColumnValueName;

            // The Id column supplies both CashdeskId and RecordId, and Code is read through the
            // schema column's value name as a plain string.
            var cashdeskUpdatedEvent = new CashdeskUpdatedEvent
            {
                CashdeskId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<System.Guid>(idColumnName),
                Code = entity.GetTypedColumnValue<string>(codeColumnName),
            };

            return cashdeskUpdatedEvent;
        }
    }
}
