/*
 * Keeps a local Shop table in step with shop events. A create is ignored when the id already
 * exists, an update acts as an upsert, and a delete removes the shop only if it is present. Create
 * and update take RecordId, falling back to ShopId when RecordId is Guid.Empty; delete looks only
 * at RecordId.
 */
using System;
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Shop;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Shop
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
            var shopId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ShopId;

            // A repeated create leaves the existing shop untouched instead of overwriting its name
            // or code.
            if (_storage.Shop.Any(c => c.Id == shopId))
            {
                return;
            }
            
            var shop = new Domain.Shop(shopId, @event.Code, @event.Name);
           
            _storage.Shop.Add(shop);
            _storage.SaveChanges();
        }

        public void Handle(ShopUpdatedEvent @event)
        {
            var shopId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ShopId;
            
            var shop = _storage.Shop.Find(shopId);
            if (shop != null)
            {
                shop.Name = @event.Name;
                shop.Code = @event.Code;
                _storage.SaveChanges();
                return;
            }
            
            // An update for an unknown shop creates it, so an update that arrives before its
            // create still stores the shop, and the later create is then skipped.
            shop = new Domain.Shop(shopId, @event.Code, @event.Name);

            _storage.Shop.Add(shop);
            _storage.SaveChanges();
        }

        public void Handle(ShopDeletedEvent @event)
        {
            var shop = _storage.Shop.FirstOrDefault(i => i.Id == @event.RecordId);
            if (shop != null)
            {
                _storage.Shop.Remove(shop);
                _storage.SaveChanges();
            }
        }
    }
}
