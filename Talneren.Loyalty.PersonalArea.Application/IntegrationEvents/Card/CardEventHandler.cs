/*
 * Mirrors card integration events into local storage, linking each card to a locally stored
 * contact when the event names one. A create skips ids already present, an update modifies an
 * existing card or inserts it when missing, and a delete removes a matching card. Changes are
 * saved once per event.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.PersonalArea.Domain;
using System;
using System.Linq;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.Contact;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Card
{
    public class CardEventHandler : IIntegrationEventHandler<CardCreatedEvent>, IIntegrationEventHandler<CardUpdatedEvent>, IIntegrationEventHandler<CardDeletedEvent>
    {
        private readonly IStorage _storage;

        public CardEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(CardCreatedEvent @event)
        {
            // RecordId wins; CardId is used only when RecordId is Guid.Empty.
            var cardId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CardId;
            var cardExists = _storage.Card.Any(c => c.Id == cardId);
            if (cardExists)
            {
                return;
            }

            Domain.Contact contact = null;
            // Guid.Empty means no contact, so the lookup is skipped and the card is built with a
            // null contact.
            if (@event.ContactId != Guid.Empty)
            {
                contact = _storage.Contact.Find(@event.ContactId);
            }

            var card = new Domain.Card(cardId, @event.Number, @event.IsMain, contact);

            _storage.Card.Add(card);

            _storage.SaveChanges();
        }

        public void Handle(CardUpdatedEvent @event)
        {
            var cardId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CardId;

            Domain.Contact contact = null;
            if (@event.ContactId != Guid.Empty)
            {
                contact = _storage.Contact.Find(@event.ContactId);
            }

            // Include loads the card's Contact navigation together with the card.
            var card = _storage.Card.Include(c => c.Contact).FirstOrDefault(c => c.Id == cardId);
            if (card != null)
            {
                // The event's State is cast straight to the domain enum, so the numeric values of
                // the two enums must line up.
                card.Update(@event.Number, contact, (Domain.CardState)@event.State, @event.IsMain);

                _storage.SaveChanges();
                return;
            }

            // This is the insert path for an unknown card; unlike the update path it takes no
            // State from the event.
            card = new Domain.Card(cardId, @event.Number, @event.IsMain, contact);

            _storage.Card.Add(card);

            _storage.SaveChanges();
        }

        public void Handle(CardDeletedEvent @event)
        {
            var card = _storage.Card.FirstOrDefault(i => i.Id == @event.RecordId);
            if (card != null)
            {
                _storage.Card.Remove(card);

                _storage.SaveChanges();
            }
        }
    }
}
