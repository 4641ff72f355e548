/*
 * Mirrors products as an id and a code. A create is ignored when any stored product already has
 * the same code, even if the ids differ. An update changes the code of the product found by id; if
 * that id is unknown, it creates the product, unless the code is already taken.
 */
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Product
{
    public class ProductEventHandler : IIntegrationEventHandler<ProductCreatedEvent>, IIntegrationEventHandler<ProductUpdatedEvent>
    {
        private readonly IStorage _storage;

        public ProductEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ProductCreatedEvent @event)
        {
            // Duplicates are detected by code, not by id, so a new id with an existing code is
            // dropped.
            var productExists = _storage.Product.Any(c => c.Code == @event.Code);

            if (productExists)
            {
                return;
            }

            var product = new Domain.Product(@event.ProductId, @event.Code);
            _storage.Product.Add(product);
            _storage.SaveChanges();
        }

        public void Handle(ProductUpdatedEvent @event)
        {
            var storedProduct = _storage.Product.Find(@event.ProductId);
            if (storedProduct != null)
            {
                // The code is changed with no uniqueness check against other products.
                storedProduct.Code = @event.Code;
                _storage.SaveChanges();
                return;
            }

            // Same code guard as in the create handler.
            var productExists = _storage.Product.Any(c => c.Code == @event.Code);

            if (productExists)
            {
                return;
            }

            var product = new Domain.Product(@event.ProductId, @event.Code);
            _storage.Product.Add(product);
            _storage.SaveChanges();
        }
    }
}
