/*
 * Turns an updated unsubscribe reason record into an UnsubscribeReasonUpdated event and saves it
 * to the event log under that name.
 */
using System;
using Terrasoft.Core.Entities;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.UnsubscribeReason;

namespace Talneren.Loyalty.BpmOnline.Handlers.UnsubscribeReason
{
    public class OnUpdatedUnsubscribeReasonHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedUnsubscribeReasonHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            var unsubscribeReasonUpdatedEvent = CreateEvent(entity);
            _eventBus.SaveEvent("UnsubscribeReasonUpdated", unsubscribeReasonUpdatedEvent);
        }

        private UnsubscribeReasonUpdatedEvent CreateEvent(Entity entity)
        {
            const string idColumnName = "Id";
            // Column values are read by each column's ColumnValueName, resolved through the entity
            // schema, rather than by the plain column name.
            var idColumnValueName = entity.Schema.Columns.FindByName(idColumnName).ColumnValueName;
            const string codeColumnName = "Code";
            var codeColumnValueName = entity.Schema.Columns.FindByName(codeColumnName).ColumnValueName;

            // The same Id value fills both UnsubscribeReasonId and RecordId, so consumers can use
            // either field to identify the record.
            return new UnsubscribeReasonUpdatedEvent()
            {
                UnsubscribeReasonId = entity.GetTypedColumnValue<Guid>(idColumnValueName),
                RecordId = entity.GetTypedColumnValue<Guid>(idColumnValueName),
                Code = entity.GetTypedColumnValue<string>(codeColumnValueName)
            };
        }
    }
}
