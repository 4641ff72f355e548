/*
 * Keeps local Shop rows, each holding a code and a name, in step with shop events. Create ignores
 * an id that is already stored, update changes the code and name or creates a missing shop, and
 * delete removes the row. Each handler commits its change through the shared IStorage.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Shop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Shop
{
    public class ShopEventHandler:IIntegrationEventHandler<ShopCreatedEvent>
            ,IIntegrationEventHandler<ShopUpdatedEvent>            
            ,IIntegrationEventHandler<ShopDeletedEvent>
    {
        private readonly IStorage _storage;

        public ShopEventHandler(IStorage storage) { 
            _storage = storage;
        }

        public void Handle(ShopCreatedEvent @event)
        {
            // RecordId is used when it is non-empty and ShopId otherwise; a shop already stored
            // under the result makes the create a no-op.
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ShopId;

            if (_storage.Shop.Any(c => c.Id == id))
            {
                return;
            }


            var data = new Talneren.Loyalty.Core.DB.Model.Shop(id, @event.Code, @event.Name);
            _storage.Shop.Add(data);
            _storage.SaveChanges(); ;
        }

        public void Handle(ShopUpdatedEvent @event)
        {
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ShopId;

            // A shop found by id gets the event's name and code; a missing shop is created from
            // them, so an update can stand in for a create.
            var data = _storage.Shop.Find(id);
            if (data != null)
            {
                data.Name = @event.Name;
                data.Code = @event.Code;            
                _storage.SaveChanges(); ;
            }
            else
            {
                data = new Talneren.Loyalty.Core.DB.Model.Shop(id, @event.Code, @event.Name);
                _storage.Shop.Add(data);
                _storage.SaveChanges();
            }
        }


        public void Handle(ShopDeletedEvent @event)
        {
            // Deletion matches on RecordId alone and does nothing when no shop has that id.
            var rec = _storage.Shop.FirstOrDefault(i => i.Id == @event.RecordId);
            if (rec != null)
            {
             
                _storage.Shop.Remove(rec);
                _storage.SaveChanges();


            }

        }

    }
}
