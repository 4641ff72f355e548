/*
 * Turns a newly inserted promo code record into a PromoCodeCreated event and passes it to the
 * injected event log. OnInserted first checks that the Code column holds text, and a record with a
 * null or empty code produces no event. For the rest, CreateEvent resolves each column's value
 * name through the entity schema and reads the values. The record Id fills both PromoCodeId and
 * RecordId, and the start and finish dates are converted to UTC.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using System;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.PromoCode
{
    [SchemaHandler(typeof(PromoCodeModel))]
    public class OnInsertedPromoCodeHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedPromoCodeHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            // The filter runs before the event is built, so a record without a code never reaches
            // CreateEvent or the log.
            if (IsSatisfiesFiltering(entity))
            {
                PromoCodeCreatedEvent @event = CreateEvent(entity);
                _eventBus.SaveEvent("PromoCodeCreated", @event);
            }
        }

        private PromoCodeCreatedEvent CreateEvent(Entity entity)
        {
            string idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
            string promoCodePoolColumnName = entity.Schema.Columns.FindByName("Pool").ColumnValueName;
            string contactColumnName = entity.Schema.Columns.FindByName("Contact").ColumnValueName;
            string startDateColumnName = entity.Schema.Columns.FindByName("StartDate").ColumnValueName;
            string finishDateColumnName = entity.Schema.Columns.FindByName("FinishDate").ColumnValueName;

            // The dates are read untyped so that an empty column stays null. The nullable cast
            // yields null and the null-conditional then skips ToUniversalTime. A stored date is
            // converted, so a local 12:00 on a server at UTC+3 becomes 09:00 UTC.
            var startDate = entity.GetColumnValue(startDateColumnName);
            var finishDate = entity.GetColumnValue(finishDateColumnName);

            PromoCodeCreatedEvent @event = new PromoCodeCreatedEvent
            {
                PromoCodeId = entity.GetTypedColumnValue<Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(idColumnName),
                ContactId = entity.GetTypedColumnValue<Guid>(contactColumnName),
                PoolId = entity.GetTypedColumnValue<Guid>(promoCodePoolColumnName),
                Code = entity.GetTypedColumnValue<string>(codeColumnName),
                StartDate = ((DateTime?)startDate)?.ToUniversalTime(),
                FinishDate = ((DateTime?)finishDate)?.ToUniversalTime()
            };
            return @event;
        }

        private bool IsSatisfiesFiltering(Entity entity)
        {
            string codeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
            return !string.IsNullOrEmpty(entity.GetTypedColumnValue<string>(codeColumnName));
        }
    }
}
