/*
 * Applies card created and updated integration events to SmrCard records. Both paths take the
 * record id from RecordId, falling back to CardId when RecordId is Guid.Empty. An update loads the
 * existing card, sets its contact and mapped state, runs the entity handlers service's update step
 * and saves through entity storage; a missing card is only logged. A create inserts a card in the
 * New state only when no row with that id exists, so a repeated created event adds nothing.
 */
using System;
using Common.Logging;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.EntityStorage;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.Card;
using CardState = Talneren.Loyalty.IntegrationEvents.Card.CardState;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.Card
{
    public class CardEventHandler : IIntegrationEventHandler<CardCreatedEvent>, IIntegrationEventHandler<CardUpdatedEvent>
    {
        private readonly IEntityStorage _entityStorage;
        private readonly ILog _logger;
        private readonly ICallEntityHandlersService _callEntityHandlersService;
        private readonly UserConnection _userConnection;

        public CardEventHandler(IEntityStorage entityStorage, ICallEntityHandlersService callEntityHandlersService, IHandlerUserConnection handlerUserConnection)
        {
            _userConnection = handlerUserConnection.UserConnection;
            _entityStorage = entityStorage;
            _callEntityHandlersService = callEntityHandlersService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        public void Handle(CardUpdatedEvent @event)
        {
            // Example: RecordId = Guid.Empty with CardId = X gives id = X; any non-empty RecordId
            // wins over CardId.
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CardId;
            // Loads every schema column so the saved entity carries its full current values, with
            // admin rights turned off for the query.
            var select = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("SmrCard")) { UseAdminRights = false };
            select.AddAllSchemaColumns(false);
            var card = select.GetEntity(_userConnection, id);
            if (card != null)
            {
                // Unlike InsertCard, the contact is set even when the event's ContactId is
                // Guid.Empty.
                card.SetColumnValue("ContactId", @event.ContactId);
                card.SetColumnValue("StateId", GetCardState(@event.State));
                // The entity handlers service runs on the modified card before it is saved through
                // entity storage.
                _callEntityHandlersService.UpdateEntity(card,null);
                _entityStorage.Save(card);
            }
            else 
            {
                _logger.Error("Card update error: card not found - " + id);
            }
        }

        public void Handle(CardCreatedEvent @event)
        {
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CardId;
            // The count check makes the created event idempotent: a second event with the same id
            // finds the row and inserts nothing.
            if (IsCardNotExists(id)) 
            {
                InsertCard(@event);            
            }
        }

        private void InsertCard(CardCreatedEvent @event) 
        {
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CardId;
            var card = _userConnection.EntitySchemaManager.GetInstanceByName("SmrCard").CreateEntity(_userConnection);
            card.UseAdminRights = false;
            // Defaults are filled first so the explicit Id, Number, contact and state set below
            // override them.
            card.SetDefColumnValues();
            card.SetColumnValue("Id", id);
            card.SetColumnValue("Number", @event.Number);

            if (@event.ContactId != Guid.Empty) 
            {
                card.SetColumnValue("ContactId", @event.ContactId);
            }
            
            // A new card always starts in the New state; CardCreatedEvent's fields are not
            // consulted for the state.
            card.SetColumnValue("StateId", Constants.CardState.New);
            _callEntityHandlersService.InsertEntity(card, null);
            _entityStorage.Save(card);
        }

        private bool IsCardNotExists(Guid id)
        {
            var selectCard = new Select(_userConnection).Column(Func.Count("Id")).From("SmrCard").Where("Id")
                .IsEqual(Column.Parameter(id));
            
            // Counts rows with the given id; a count of zero means the card can be inserted.
            return selectCard.ExecuteScalar<int>() == 0;
        }

        /// <summary>
        /// Maps the integration enum to SmrCard state ids. Activated and Blocked map directly; any
        /// other value, including unknown ones, maps to New.
        /// </summary>
        private static Guid GetCardState(CardState cardState)
        {
            switch (cardState)
            {
                case CardState.Activated: return Constants.CardState.Activated;
                case CardState.Blocked: return Constants.CardState.Blocked;
                default: return Constants.CardState.New;
            }
        }
    }
}
