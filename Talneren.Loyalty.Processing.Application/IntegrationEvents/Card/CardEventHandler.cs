/*
 * Synchronises loyalty cards from integration events, matching created and updated events by card
 * Number and deleted events by Id. The owning contact is looked up by id. It stays null when the
 * event carries Guid.Empty or the contact is not stored here. An update for an unknown number
 * inserts the card.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Card
{
    public class CardEventHandler : IIntegrationEventHandler<CardCreatedEvent>, IIntegrationEventHandler<CardUpdatedEvent>,
        IIntegrationEventHandler<CardDeletedEvent>
    {
        private readonly IStorage _storage;
        
        public CardEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(CardCreatedEvent @event)
        {
            if (_storage.Card.Any(c => c.Number == @event.Number))
            {
                return;
            }
            
            Domain.Contact customer = null;

            // Guid.Empty marks a card without an owner, so the lookup is skipped.
            if (@event.ContactId != Guid.Empty)
            {
                customer = _storage.Contact.FirstOrDefault(c => c.Id == @event.ContactId);
            }

            var item = new Domain.Card(@event.CardId, @event.Number, customer);
            _storage.Card.Add(item);
            _storage.SaveChanges();
        }

        public void Handle(CardUpdatedEvent @event)
        {
            Domain.Contact customer = null;

            if (@event.ContactId != Guid.Empty)
            {
                customer = _storage.Contact.FirstOrDefault(c => c.Id == @event.ContactId);
            }

            // Include loads the card's current contact together with the card.
            var item = _storage.Card.Include(c => c.Contact).FirstOrDefault(c => c.Number == @event.Number);

            if (item != null)
            {
                // The event state is cast to Domain.CardState by its numeric value, so both enums
                // must keep matching numbers.
                item.Update(@event.Number, customer, (Domain.CardState)@event.State);
                _storage.SaveChanges();
            }
            else
            {
                // This path builds the card from id, number and contact only, and the event's
                // State is not applied.
                item = new Domain.Card(@event.CardId, @event.Number, customer);
                _storage.Card.Add(item);
                _storage.SaveChanges();
            }
        }

        public void Handle(CardDeletedEvent @event)
        {
            var item = _storage.Card.FirstOrDefault(i => i.Id == @event.RecordId);
            if (item != null)
            {
                _storage.Card.Remove(item);
                _storage.SaveChanges();
            }
        }
    }
}
