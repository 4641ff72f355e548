/*
 * Turns a newly inserted unsubscribe reason record into an UnsubscribeReasonCreated event and
 * saves it to the event log under that name.
 */
using System;
using Terrasoft.Core.Entities;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.UnsubscribeReason;

namespace Talneren.Loyalty.BpmOnline.Handlers.UnsubscribeReason
{
    public class OnInsertedUnsubscribeReasonHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedUnsubscribeReasonHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            var unsubscribeReasonCreatedEvent = CreateEvent(entity);
            _eventBus.SaveEvent("UnsubscribeReasonCreated", unsubscribeReasonCreatedEvent);
        }

        private UnsubscribeReasonCreatedEvent CreateEvent(Entity entity)
        {
            const string idColumnName = "Id";
            // Column values are read by each column's ColumnValueName, resolved through the entity
            // schema, rather than by the plain column name.
            var idColumnValueName = entity.Schema.Columns.FindByName(idColumnName).ColumnValueName;
            const string codeColumnName = "Code";
            var codeColumnValueName = entity.Schema.Columns.FindByName(codeColumnName).ColumnValueName;

            // The same Id value fills both UnsubscribeReasonId and RecordId, so consumers can use
            // either field to identify the record.
            return new UnsubscribeReasonCreatedEvent()
            {
                UnsubscribeReasonId = entity.GetTypedColumnValue<Guid>(idColumnValueName),
                RecordId = entity.GetTypedColumnValue<Guid>(idColumnValueName),
                Code = entity.GetTypedColumnValue<string>(codeColumnValueName)
            };
        }
    }
}
