/*
 * Mirrors products from integration events into local storage, keyed by the event's RecordId or,
 * when that is Guid.Empty, by its ProductId. Creation is idempotent: a product that is already
 * stored is left as it is. Update works as an upsert, so an update that arrives before or without
 * its creation still yields the product.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.IntegrationEvents.Product;
using System;
using System.Linq;
using Model = Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Product
{
    public class ProductEventHandler :
        IIntegrationEventHandler<ProductCreatedEvent>,
        IIntegrationEventHandler<ProductUpdatedEvent>
    {
        private readonly IStorage _storage;
        public ProductEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ProductCreatedEvent @event)
        {
            // Guid.Empty in RecordId means the id is carried in ProductId instead; the update
            // handler uses the same rule.
            var productId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ProductId;
            // Skipping a known id makes a redelivered creation event harmless.
            if (_storage.Product.Any(c => c.Id == productId))
            {
                return;
            }

            var product = new Model.Product(productId, @event.Code, @event.Name);
            _storage.Product.Add(product);
            _storage.SaveChanges();
        }

        public void Handle(ProductUpdatedEvent @event)
        {
            var productId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ProductId;
            var product = _storage.Product.Find(productId);
            if (product != null)
            {
                product.Code = @event.Code;
                product.Name = @event.Name;
                _storage.SaveChanges();
            }
            else
            {
                product = new Model.Product(productId, @event.Code, @event.Name);
                _storage.Product.Add(product);
                _storage.SaveChanges();
            }
        }
    }
}
