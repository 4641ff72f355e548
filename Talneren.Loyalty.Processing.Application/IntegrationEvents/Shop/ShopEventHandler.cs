/*
 * Keeps the local shop records in step with shop events. Create and update find a shop by Code,
 * while delete finds it by Id through the RecordId of the event. Each handler saves only when it
 * changes something, and repeated create or delete events leave a single record or none.
 */
using Talneren.Loyalty.IntegrationEvents.Shop;
using Talneren.Common.Events;
using System.Linq;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Shop
{
    public class ShopEventHandler : 
        IIntegrationEventHandler<ShopCreatedEvent>,
        IIntegrationEventHandler<ShopUpdatedEvent>, 
        IIntegrationEventHandler<ShopDeletedEvent>
    {
        private readonly IStorage _storage;

        public ShopEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ShopCreatedEvent @event)
        {
            // A create event whose code is already stored is skipped, so a repeated event adds no
            // duplicate and leaves the stored name unchanged.
            if (_storage.Shop.Any(c =>
                c.Code == @event.Code))
            {
                return;
            }

            var shop = new Domain.Shop(@event.ShopId, @event.Code, @event.Name);

            _storage.Shop.Add(shop);

            _storage.SaveChanges();
        }

        public void Handle(ShopUpdatedEvent @event)
        {
            var shop = _storage.Shop.FirstOrDefault(s =>
                    s.Code == @event.Code
                    );

            if (shop != null)
            {
                // Only Name changes; the stored Id and Code are kept even when the ShopId of the
                // event differs.
                shop.Name = @event.Name;
                _storage.SaveChanges();
                return;
            }

            // create a new
            shop = new Domain.Shop(@event.ShopId, @event.Code, @event.Name);
            // An update for an unknown code adds the shop, so an update that arrives before its
            // create still leaves the shop stored.
            _storage.Shop.Add(shop);
            _storage.SaveChanges();
        }

        public void Handle(ShopDeletedEvent @event)
        {
            // Matches on Id, unlike create and update, which match on Code.
            var shop = _storage.Shop.FirstOrDefault(i =>
                i.Id == @event.RecordId
                );

            if (shop != null)
            {
                _storage.Shop.Remove(shop);
                _storage.SaveChanges();
            }
        }
    }
}
