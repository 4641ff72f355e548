/*
 * Turns an updated card record into a CardUpdatedEvent saved as "CardUpdated", skipping cards
 * whose number is null or empty. OnUpdated filters first. CreateEvent then reads the number, id,
 * contact, state and main flag through each schema column's value name, and GetCardState maps the
 * stored state Guid onto the CardState enum.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Card;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Card
{
    public class OnUpdatedCardHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        public OnUpdatedCardHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        public void OnUpdated(Entity entity)
        {
            if (IsSatisfiesFiltering(entity))
            {
                var updatedEvent = CreateEvent(entity);
                _eventBus.SaveEvent("CardUpdated", updatedEvent);
            }
        }

        /// <summary>
        /// Same rule as on insert: an empty or missing Number suppresses the event, so a card whose
        /// number is cleared stops having its updates logged.
        /// </summary>
        private bool IsSatisfiesFiltering(Entity entity)
        {
            var numberColumnName = entity.Schema.Columns.FindByName(nameof(CardUpdatedEvent.Number)).ColumnValueName;
            return !string.IsNullOrEmpty(entity.GetTypedColumnValue<string>(numberColumnName));
        }

        private CardUpdatedEvent CreateEvent(Entity entity)
        {
            var numberColumnName = entity.Schema.Columns.FindByName(nameof(CardCreatedEvent.Number)).ColumnValueName;
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var contactColumnName = entity.Schema.Columns.FindByName("Contact").ColumnValueName;
            var stateColumnName = entity.Schema.Columns.FindByName(nameof(CardUpdatedEvent.State)).ColumnValueName;
            var isMainColumnName = entity.Schema.Columns.FindByName(nameof(CardCreatedEvent.IsMain)).ColumnValueName;

            // Id fills both CardId and RecordId, while the state column holds a Guid that is
            // translated through GetCardState rather than copied.
            var cardUpdatedEvent = new CardUpdatedEvent()
            {
                CardId = entity.GetTypedColumnValue<Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(idColumnName),
                Number = entity.GetTypedColumnValue<string>(numberColumnName),
                ContactId = entity.GetTypedColumnValue<Guid>(contactColumnName),
                State = GetCardState(entity.GetTypedColumnValue<Guid>(stateColumnName)),
                IsMain = entity.GetTypedColumnValue<bool>(isMainColumnName)
            };

            return cardUpdatedEvent;
        }

        /// <summary>
        /// Compares the Guid against the three Constants.CardState values. For example, a Guid
        /// equal to Constants.CardState.Blocked yields CardState.Blocked. A Guid that matches none
        /// of them falls back to CardState.New, the same result as the New constant gives.
        /// </summary>
        private CardState GetCardState(Guid guidState)
        {
            if (guidState == Constants.CardState.New)
                return CardState.New;
            else if (guidState == Constants.CardState.Activated)
                return CardState.Activated;
            else if (guidState == Constants.CardState.Blocked)
                return CardState.Blocked;
            else
                return CardState.New;
        }
    }
}
