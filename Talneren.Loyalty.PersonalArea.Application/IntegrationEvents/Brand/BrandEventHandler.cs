/*
 * Keeps the local brand table in step with brand integration events. A create inserts a brand
 * unless its id already exists, an update changes an existing brand or inserts it when missing,
 * and a delete removes it if found. Each handler saves through the shared storage only when it has
 * changed something.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Brand;
using System;
using System.Linq;
using Talneren.Loyalty.IntegrationEvents;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Brand
{
    public class BrandEventHandler : IIntegrationEventHandler<BrandCreatedEvent>, IIntegrationEventHandler<BrandUpdatedEvent>, IIntegrationEventHandler<BrandDeletedEvent>
    {
        private readonly IStorage _storage;

        public BrandEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BrandCreatedEvent @event)
        {
            // RecordId is used when set; BrandId is the fallback only when RecordId is Guid.Empty.
            var brandId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.BrandId;
            var brandExists = _storage.Brand.Any(c => c.Id == brandId);
            // A repeated create for a known id is ignored, so a replayed event adds no duplicate.
            if (brandExists)
            {
                return;
            }

            var brand = new Domain.Brand(brandId, @event.Code, @event.PersonalAreaSmsSenderName, @event.PersonalAreaSmsTemplate);

            _storage.Brand.Add(brand);

            _storage.SaveChanges();
        }

        public void Handle(BrandUpdatedEvent @event)
        {
            var brandId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.BrandId;
            var brand = _storage.Brand.Find(brandId);
            if (brand != null)
            {
                brand.Code = @event.Code;
                brand.UpdateSettings(@event.PersonalAreaSmsSenderName, @event.PersonalAreaSmsTemplate);

                _storage.SaveChanges();
                return;
            }

            // No brand is stored under this id, so the update acts as a create with the same
            // values.
            brand = new Domain.Brand(brandId, @event.Code, @event.PersonalAreaSmsSenderName, @event.PersonalAreaSmsTemplate);

            _storage.Brand.Add(brand);

            _storage.SaveChanges();
        }

        public void Handle(BrandDeletedEvent @event)
        {
            // Deletion matches on RecordId alone; an unknown id leaves storage untouched and
            // nothing is saved.
            var brand = _storage.Brand.FirstOrDefault(i => i.Id == @event.RecordId);
            if (brand != null)
            {
                _storage.Brand.Remove(brand);

                _storage.SaveChanges();
            }
        }
    }
}
