/*
 * Mirrors promo codes from integration events, linking each one to its pool and, optionally, to a
 * contact. A code is stored only when its pool is already present locally, so an event for an
 * unknown pool leaves nothing behind. Creation skips ids that are already stored. Update
 * overwrites the code's fields or, if the code is missing, creates it the way the creation handler
 * does.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Model = Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.PromoCode
{
    public class PromoCodeEventHandler :
        IIntegrationEventHandler<PromoCodeCreatedEvent>,
        IIntegrationEventHandler<PromoCodeUpdatedEvent>
    {
        private readonly IStorage _storage;
        public PromoCodeEventHandler(IStorage storage)
        {
            _storage = storage;
        }
        public void Handle(PromoCodeCreatedEvent @event)
        {
            var promoCodeId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PromoCodeId;
            if (_storage.PromoCode.Any(c => c.Id == promoCodeId))
            {
                return;
            }
            Model.Contact contact = null;
            // A default ContactId means no contact, and a non-default id that is not stored also
            // leaves contact null.
            if (@event.ContactId != default)
            {
                contact = _storage.Contact.Find(@event.ContactId);
            }
            var pool = _storage.PromoCodePool.Find(@event.PoolId);
            // Without a pool no code is created and nothing is saved.
            if (pool != null)
            {
                var promoCode = new Model.PromoCode(
                    promoCodeId,
                    @event.Code,
                    pool,
                    contact,
                    @event.StartDate,
                    @event.FinishDate);
                _storage.PromoCode.Add(promoCode);
                _storage.SaveChanges();
            }
        }

        public void Handle(PromoCodeUpdatedEvent @event)
        {
            var promoCodeId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PromoCodeId;
            Model.Contact contact = null;
            if (@event.ContactId != default)
            {
                contact = _storage.Contact.Find(@event.ContactId);
            }
            // The current contact is loaded together with the code, so the assignment below
            // replaces a loaded reference.
            var promoCode = _storage.PromoCode.Include(c => c.Contact).FirstOrDefault(c => c.Id == promoCodeId);
            var pool = _storage.PromoCodePool.Find(@event.PoolId);
            if (promoCode != null)
            {
                promoCode.Code = @event.Code;
                // An event without a contact clears the stored one.
                promoCode.Contact = contact;
                promoCode.StartDate = @event.StartDate;
                promoCode.FinishDate = @event.FinishDate;
                // A pool that is not stored leaves the code's current pool in place instead of
                // failing.
                if (pool != null)
                {
                    promoCode.Pool = pool;
                }
                _storage.SaveChanges();
            }
            else
            {
                if (pool != null)
                {
                    promoCode = new Model.PromoCode(
                        promoCodeId,
                        @event.Code,
                        pool,
                        contact,
                        @event.StartDate,
                        @event.FinishDate);
                    _storage.PromoCode.Add(promoCode);
                    _storage.SaveChanges();
                }
            }
        }
    }
}
