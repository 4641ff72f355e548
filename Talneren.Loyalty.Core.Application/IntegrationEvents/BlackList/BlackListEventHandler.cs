/*
 * Keeps the phone and email blacklist tables in step with blacklist integration events. Each
 * handler takes the record key from RecordId, or from Id when RecordId is empty. Values containing
 * '@' go to the email table, and all other values are normalised by PhoneConverter and go to the
 * phone table. Create skips ids already present. Update changes the existing row, or adds one and
 * drops any row with that id from the other table. Delete removes from the phone table, or else
 * from the email table, and then saves.
 */
using System;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.Core.DB.Service;
using Talneren.Loyalty.IntegrationEvents.BlackList;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.BlackList;

public class BlackListEventHandler :
    IIntegrationEventHandler<BlackListItemCreatedEvent>,
    IIntegrationEventHandler<BlackListItemUpdatedEvent>,
    IIntegrationEventHandler<BlackListItemDeletedEvent>
{
    private readonly IStorage _storage;

    public BlackListEventHandler(IStorage storage)
    {
        _storage = storage;
    }

    public void Handle(BlackListItemCreatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.Id;
        // An '@' anywhere in Value marks it as an email; every other value is treated as a phone
        // number.
        if (@event.Value.Contains('@'))
        {
            // Emails are stored lower-cased, so the stored form does not depend on the casing in
            // the event.
            @event.Value = @event.Value?.ToLower();
            // Duplicates are detected by id only: a repeat event with the same id is ignored even
            // if its value differs, and nothing is saved.
            var alreadyExist = _storage.EmailBlackList.Any(i => i.Id == id);
            if (alreadyExist)
            {
                return;
            }
            var newEntity = new BlackListItemEmail(id, @event.Value);
            _storage.EmailBlackList.Add(newEntity);
        }
        else
        {
            var alreadyExist = _storage.PhoneBlackList.Any(i => i.Id == id);
            if (alreadyExist)
            {
                return;
            }
            // Phone numbers are normalised before storage so stored values share one format.
            var phone = PhoneConverter.ConvertToUniversalFormat(@event.Value);
            var newEntity = new BlackListItemPhone(id, phone);
            _storage.PhoneBlackList.Add(newEntity);
        }
        _storage.SaveChanges();
    }

    public void Handle(BlackListItemUpdatedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.Id;
        if (@event.Value.Contains('@'))
        {
            var updatedEmail = EmailConverter.ConvertEmail(@event.Value);
            var entity = _storage.EmailBlackList.FirstOrDefault(i => i.Id == id);
            if (entity != null)
            {
                entity.Email = updatedEmail;
            }
            else
            {
                entity = new BlackListItemEmail(id, updatedEmail);
                _storage.EmailBlackList.Add(entity);
                // A record whose value switched from phone to email keeps its id, so the old phone
                // row is removed and the id ends up in one table only.
                var phoneItem = _storage.PhoneBlackList.FirstOrDefault(i => i.Id == id);
                if (phoneItem != null)
                {
                    _storage.PhoneBlackList.Remove(phoneItem);
                }
            }
        }
        else
        {
            var entity = _storage.PhoneBlackList.FirstOrDefault(i => i.Id == id);
            var phone = PhoneConverter.ConvertToUniversalFormat(@event.Value);
            if (entity != null)
            {
                entity.Phone = phone;
            }
            else
            {
                entity = new BlackListItemPhone(id, phone);
                _storage.PhoneBlackList.Add(entity);
                // Same switch the other way: an email record that became a phone loses its email
                // row.
                var emailItem = _storage.EmailBlackList.FirstOrDefault(i => i.Id == id);
                if (emailItem != null)
                {
                    _storage.EmailBlackList.Remove(emailItem);
                }
            }
        }
        _storage.SaveChanges();
    }

    public void Handle(BlackListItemDeletedEvent @event)
    {
        var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.Id;
        // The phone table is checked first and the email table only when no phone row matches; an
        // unknown id changes nothing before the save.
        var phoneItem = _storage.PhoneBlackList.FirstOrDefault(i => i.Id == id);
        if (phoneItem != null)
        {
            _storage.PhoneBlackList.Remove(phoneItem);
        }
        else
        {
            var emailItem = _storage.EmailBlackList.FirstOrDefault(i => i.Id == id);
            if(emailItem != null)
            {
                _storage.EmailBlackList.Remove(emailItem);
            }
        }
        _storage.SaveChanges();
    }
}
