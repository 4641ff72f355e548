/*
 * Mirrors bonus type create, update and delete events into the BonusType table. Create and update
 * take the key from RecordId, or from BonusTypeId when RecordId is empty. Create ignores an id
 * that already exists. Update overwrites Code and AllowRefunds, or inserts the row when it is
 * missing, and delete matches on RecordId alone.
 */
using System;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.BonusType;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.BonusType;

public class BonusTypeEventHandler :
    IIntegrationEventHandler<BonusTypeCreatedEvent>,
    IIntegrationEventHandler<BonusTypeUpdatedEvent>,
    IIntegrationEventHandler<BonusTypeDeletedEvent>
{
    private readonly IStorage _storage;

    public BonusTypeEventHandler(IStorage storage)
    {
        _storage = storage;
    }

    public void Handle(BonusTypeCreatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.BonusTypeId;
        var alreadyExist = _storage.BonusType.Any(c => c.Id == id);
        if (alreadyExist)
        {
            return;
        }

        var newEntity = new DB.Model.BonusType(id, @event.Code, @event.AllowRefunds);
        _storage.BonusType.Add(newEntity);
        _storage.SaveChanges();
    }

    public void Handle(BonusTypeUpdatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.BonusTypeId;

        // Find returns an already tracked entity before querying; a missing row turns the update
        // into an insert, so an update for an unknown id still creates it.
        var entity = _storage.BonusType.Find(id);

        if (entity != null)
        {
            entity.Code = @event.Code;
            entity.AllowRefunds = @event.AllowRefunds;
            _storage.SaveChanges();
            return;
        }

        var newEntity = new DB.Model.BonusType(id, @event.Code, @event.AllowRefunds);
        _storage.BonusType.Add(newEntity);
        _storage.SaveChanges();
    }

    public void Handle(BonusTypeDeletedEvent @event)
    {
        // Unlike create and update, only RecordId is matched here, with no fallback to
        // BonusTypeId; a missing row is ignored and nothing is saved.
        var entity = _storage.BonusType.FirstOrDefault(i => i.Id == @event.RecordId);
        if (entity != null)
        {
            _storage.BonusType.Remove(entity);
            _storage.SaveChanges();
        }
    }
}
