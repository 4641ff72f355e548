/*
 * Mirrors promo codes from created and updated integration events, linking each one to its pool
 * and, optionally, to a contact. The id is RecordId unless that holds its default, in which case
 * PromoCodeId is used. A code is only inserted when its pool is found in storage; without the
 * pool, the event leaves nothing behind. Created events for an id already stored are ignored,
 * while updated events overwrite an existing code or insert it when absent.
 */
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.PromoCode
{
    public class PromoCodeEventHandler : IIntegrationEventHandler<PromoCodeCreatedEvent>,
                                         IIntegrationEventHandler<PromoCodeUpdatedEvent>
    {
        private readonly IStorage _storage;

        public PromoCodeEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PromoCodeCreatedEvent @event)
        {
            var promoCodeId = @event.RecordId != default ? @event.RecordId : @event.PromoCodeId;

            var promoCodeExists = _storage.PromoCode.Any(c => c.Id == promoCodeId);
            if (promoCodeExists)
            {
                return;
            }

            // A ContactId left at its default means no owner, and an id that Find does not locate
            // also yields null, so in both cases the code is stored unlinked.
            Domain.Contact contact = null;
            if (@event.ContactId != default)
            {
                contact = _storage.Contact.Find(@event.ContactId);
            }

            var promoCodePool = _storage.PromoCodePool.Find(@event.PoolId);
            if (promoCodePool is not null)
            {
                var promoCode = new Domain.PromoCode(promoCodeId, @event.Code, promoCodePool, contact, @event.StartDate, @event.FinishDate);
                _storage.PromoCode.Add(promoCode);
                _storage.SaveChanges();
            }
        }

        public void Handle(PromoCodeUpdatedEvent @event)
        {
            var promoCodeId = @event.RecordId != default ? @event.RecordId : @event.PromoCodeId;

            Domain.Contact contact = null;
            if (@event.ContactId != default)
            {
                contact = _storage.Contact.Find(@event.ContactId);
            }
            
            var promoCode = _storage.PromoCode.Find(promoCodeId);
            var promoCodePool = _storage.PromoCodePool.Find(@event.PoolId);
            if (promoCode is not null)
            {
                promoCode.Code = @event.Code;
                // Contact is always overwritten, so an update whose ContactId is default or
                // unknown clears the existing link.
                promoCode.Contact = contact;
                promoCode.StartDate = @event.StartDate;
                promoCode.FinishDate = @event.FinishDate;

                // Unlike the contact, the pool is replaced only when it is found; an unknown
                // PoolId keeps the current pool.
                if (promoCodePool is not null)
                {
                    promoCode.Pool = promoCodePool;
                }

                _storage.SaveChanges();
            }
            else
            {
                if (promoCodePool is not null)
                {
                    promoCode = new Domain.PromoCode(promoCodeId, @event.Code, promoCodePool, contact, @event.StartDate, @event.FinishDate);
                    _storage.PromoCode.Add(promoCode);
                    _storage.SaveChanges();
                }
            }
        }
    }
}
