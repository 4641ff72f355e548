/*
 * Mirrors brands and their cash-box SMS settings from integration events into local storage,
 * matching created and updated events by Code and deleted events by Id. An update for a code not
 * yet stored inserts the brand with the event's settings, and each handler commits with its own
 * SaveChanges call.
 */
using System.Linq;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Talneren.Common;
using Talneren.Common.Events;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Brand
{
    public class BrandEventHandler : IIntegrationEventHandler<BrandCreatedEvent>, IIntegrationEventHandler<BrandUpdatedEvent>,
        IIntegrationEventHandler<BrandDeletedEvent>
    {
        private readonly IStorage _storage;
        
        public BrandEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BrandCreatedEvent @event)
        {
            // Skipping a known code stops a redelivered created event from inserting a second row,
            // and the stored settings are left as they are.
            if (_storage.Brand.Any(c => c.Code == @event.Code))
            {
                return;
            }

            var item = new Domain.Brand(@event.BrandId, @event.Code, @event.CashBoxSmsSenderName, @event.CashBoxSmsTemplate, @event.NeedSendSmsFromCashBox);
            _storage.Brand.Add(item);
            _storage.SaveChanges();
        }

        public void Handle(BrandUpdatedEvent @event)
        {
            var item = _storage.Brand.FirstOrDefault(b => b.Code == @event.Code);

            if (item != null)
            {
                item.UpdateSettings(@event.CashBoxSmsSenderName, @event.CashBoxSmsTemplate, @event.NeedSendSmsFromCashBox);
                _storage.SaveChanges();
            }
            else
            {
                item = new Domain.Brand(@event.BrandId, @event.Code, @event.CashBoxSmsSenderName, @event.CashBoxSmsTemplate, @event.NeedSendSmsFromCashBox);
                _storage.Brand.Add(item);
                _storage.SaveChanges();
            }
        }

        public void Handle(BrandDeletedEvent @event)
        {
            // A missing record is ignored, so deleting twice or deleting an unknown id has no
            // effect.
            var item = _storage.Brand.FirstOrDefault(i => i.Id == @event.RecordId);
            if (item != null)
            {
                _storage.Brand.Remove(item);
                _storage.SaveChanges();
            }
        }
    }
}
