/*
 * Mirrors promo codes, keyed by their code text. A create is skipped when the code text exists.
 * Otherwise it resolves the optional contact and needs a stored pool; with no pool, nothing is
 * saved. An update finds the code by its text, overwrites the contact and dates, and replaces the
 * pool only when the new pool is found. An unknown code is created as in the create handler when
 * its pool exists.
 */
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.PromoCode
{
    public class PromoCodeEventHandler : IIntegrationEventHandler<PromoCodeCreatedEvent>, IIntegrationEventHandler<PromoCodeUpdatedEvent>
    {
        private readonly IStorage _storage;

        public PromoCodeEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PromoCodeCreatedEvent @event)
        {
            var codeExists = _storage.PromoCode.Any(c => c.Code == @event.Code);

            if (codeExists)
            {
                return;
            }

            // A ContactId with no matching contact leaves this null, so the code is stored without
            // a contact instead of failing.
            Domain.Contact byContact = null;

            if (@event.ContactId != null)
            {
                byContact = _storage.Contact
                    .FirstOrDefault(c => c.Id == @event.ContactId.Value);
            }

            var pool = _storage.PromoCodePool.FirstOrDefault(p => p.Id == @event.PoolId);

            if (pool != null)
            {
                var newCode = new Domain.PromoCode(@event.PromoCodeId, @event.Code, pool, byContact, @event.StartDate, @event.FinishDate);
                _storage.PromoCode.Add(newCode);
                _storage.SaveChanges();
            }
        }

        public void Handle(PromoCodeUpdatedEvent @event)
        {
            Domain.Contact byContact = null;

            if (@event.ContactId != null)
            {
                byContact = _storage.Contact
                    .FirstOrDefault(c => c.Id == @event.ContactId.Value);
            }

            // Include loads the current Contact with the code, so the assignment below replaces a
            // loaded reference; a null or unknown ContactId clears it.
            var code = _storage.PromoCode.Include(c => c.Contact).FirstOrDefault(c => c.Code == @event.Code);
            var pool = _storage.PromoCodePool.FirstOrDefault(p => p.Id == @event.PoolId);

            if (code != null)
            {
                code.Contact = byContact;
                code.StartDate = @event.StartDate;
                code.FinishDate = @event.FinishDate;

                // An unknown pool id keeps the existing pool instead of clearing it.
                if (pool != null)
                {
                    code.Pool = pool;
                }

                _storage.SaveChanges();

                return;
            }

            // An unknown code whose pool is also unknown is dropped without saving.
            if (pool != null)
            {
                code = new Domain.PromoCode(@event.PromoCodeId, @event.Code, pool, byContact, @event.StartDate, @event.FinishDate);
                _storage.PromoCode.Add(code);
                _storage.SaveChanges();
            }
        }
    }
}
