/*
 * Turns a newly inserted card record into a CardCreatedEvent and saves it to the event log as
 * "CardCreated", but only when the card has a non-empty number. OnInserted runs the filter first.
 * CreateEvent then reads each value through the schema column's value name and fills the event.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Card;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Card
{
    public class OnInsertedCardHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        public OnInsertedCardHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnInserted(Entity entity)
        {
            if (IsSatisfiesFiltering(entity))
            {
                var createdEvent = CreateEvent(entity);
                _eventBus.SaveEvent("CardCreated", createdEvent);
            }
        }

        /// <summary>
        /// Returns false for a null or empty Number, so a card inserted without a number produces
        /// no event at all.
        /// </summary>
        private bool IsSatisfiesFiltering(Entity entity)
        {
            var numberColumnName = entity.Schema.Columns.FindByName(nameof(CardCreatedEvent.Number)).ColumnValueName;
            return !string.IsNullOrEmpty(entity.GetTypedColumnValue<string>(numberColumnName));
        }

        private CardCreatedEvent CreateEvent(Entity entity)
        {
            var numberColumnName = entity.Schema.Columns.FindByName(nameof(CardCreatedEvent.Number)).ColumnValueName;
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var contactColumnName = entity.Schema.Columns.FindByName("Contact").ColumnValueName;
            var isMainColumnName = entity.Schema.Columns.FindByName(nameof(CardCreatedEvent.IsMain)).ColumnValueName;

            // The Id column fills both CardId and RecordId, and ContactId comes from the value
            // name of the Contact column.
            var cardCreatedEvent = new CardCreatedEvent()
            {
                CardId = entity.GetTypedColumnValue<Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(idColumnName),
                Number = entity.GetTypedColumnValue<string>(numberColumnName),
                ContactId = entity.GetTypedColumnValue<Guid>(contactColumnName),
                IsMain = entity.GetTypedColumnValue<bool>(isMainColumnName)
            };

            return cardCreatedEvent;
        }
    }
}
