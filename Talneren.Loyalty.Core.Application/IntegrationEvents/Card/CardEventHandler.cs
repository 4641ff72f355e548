/*
 * Mirrors card events into the Card table and links each card to a contact when the event names
 * one. Keys come from RecordId, or from CardId when RecordId is empty. Create ignores existing
 * ids. Update loads the card with its Contact and applies number, contact and state, or inserts a
 * new card when none exists. Delete matches on RecordId alone.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Card;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Card;

public class CardEventHandler :
    IIntegrationEventHandler<CardCreatedEvent>,
    IIntegrationEventHandler<CardUpdatedEvent>,
    IIntegrationEventHandler<CardDeletedEvent>
{
    private readonly IStorage _storage;

    public CardEventHandler(IStorage storage)
    {
        _storage = storage;
    }

    public void Handle(CardCreatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CardId;
        var alreadyExist = _storage.Card.Any(c => c.Id == id);
        if (alreadyExist)
        {
            return;
        }

        DB.Model.Contact? contact = null;
        // An empty ContactId means no contact, and an id that Find does not locate also leaves
        // contact null, so the card is stored without a link instead of failing.
        if (@event.ContactId != Guid.Empty)
        {
            contact = _storage.Contact.Find(@event.ContactId);
        }

        var newEntity = new DB.Model.Card(id, @event.Number, contact);
        _storage.Card.Add(newEntity);
        _storage.SaveChanges();
    }

    public void Handle(CardUpdatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CardId;

        DB.Model.Contact? contact = null;
        if (@event.ContactId != Guid.Empty)
        {
            contact = _storage.Contact.Find(@event.ContactId);
        }

        // Include loads the card's current Contact together with the card before Update changes
        // it.
        var entity = _storage.Card
            .Include(c => c.Contact)
            .FirstOrDefault(c => c.Id == id);

        if (entity != null)
        {
            // State is converted to CardState by numeric value, so the event's state numbering has
            // to match CardState.
            entity.Update(@event.Number, contact, (DB.Enums.CardState)@event.State);
            _storage.SaveChanges();
            return;
        }

        // The fallback insert uses the constructor, which takes no state, so the event's State is
        // not applied to a newly created card.
        var newEntity = new DB.Model.Card(id, @event.Number, contact);
        _storage.Card.Add(newEntity);
        _storage.SaveChanges();
    }

    public void Handle(CardDeletedEvent @event)
    {
        // Only RecordId is matched, with no fallback to CardId; an unknown id is ignored and
        // nothing is saved.
        var entity = _storage.Card.FirstOrDefault(i => i.Id == @event.RecordId);
        if (entity != null)
        {
            _storage.Card.Remove(entity);
            _storage.SaveChanges();
        }
    }
}
