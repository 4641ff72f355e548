/*
 * Mirrors brand events into the Brand table, including the cash-box SMS sender name, template and
 * send flag. Create and update take the key from RecordId, or from BrandId when RecordId is empty.
 * Create ignores an existing id. Update overwrites Code and the SMS settings, or inserts the brand
 * when it is missing, and delete matches on RecordId alone.
 */
using System;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Brand;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Brand;

public class BrandEventHandler :
    IIntegrationEventHandler<BrandCreatedEvent>,
    IIntegrationEventHandler<BrandUpdatedEvent>,
    IIntegrationEventHandler<BrandDeletedEvent>
{
    private readonly IStorage _storage;

    public BrandEventHandler(IStorage storage)
    {
        _storage = storage;
    }

    public void Handle(BrandCreatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.BrandId;
        var alreadyExist = _storage.Brand.Any(c => c.Id == id);
        if (alreadyExist)
        {
            return;
        }

        var newEntity = new DB.Model.Brand(id, @event.Code, @event.CashBoxSmsSenderName, @event.CashBoxSmsTemplate, @event.NeedSendSmsFromCashBox);
        _storage.Brand.Add(newEntity);
        _storage.SaveChanges();
    }

    public void Handle(BrandUpdatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.BrandId;

        // Find returns an already tracked entity before querying; when no brand matches, the
        // update falls through to an insert with the same values.
        var entity = _storage.Brand.Find(id);

        if (entity != null)
        {
            entity.Code = @event.Code;
            // Code is set directly, while the three SMS settings go through UpdateSettings in the
            // same order the constructor takes them.
            entity.UpdateSettings(@event.CashBoxSmsSenderName, @event.CashBoxSmsTemplate, @event.NeedSendSmsFromCashBox);
            _storage.SaveChanges();
            return;
        }

        var newEntity = new DB.Model.Brand(id, @event.Code, @event.CashBoxSmsSenderName, @event.CashBoxSmsTemplate, @event.NeedSendSmsFromCashBox);
        _storage.Brand.Add(newEntity);
        _storage.SaveChanges();
    }

    public void Handle(BrandDeletedEvent @event)
    {
        // Only RecordId is matched, with no fallback to BrandId; an unknown id is ignored and
        // nothing is saved.
        var entity = _storage.Brand.FirstOrDefault(i => i.Id == @event.RecordId);
        if (entity != null)
        {
            _storage.Brand.Remove(entity);
            _storage.SaveChanges();
        }
    }
}
