/*
 * Mirrors products from created and updated integration events into local storage. Both handlers
 * pick the id the same way: RecordId when it is not its type's default, otherwise ProductId. For
 * example, an event with RecordId unset and ProductId P is stored under P. Created inserts only if
 * no product with that id exists; updated changes name and code through Product.Update, or inserts
 * the product when it is missing.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Product
{
    public class ProductEventHandler : IIntegrationEventHandler<ProductCreatedEvent>,
                                       IIntegrationEventHandler<ProductUpdatedEvent>
    {
        private readonly IStorage _storage;

        public ProductEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ProductCreatedEvent @event)
        {
            var productId = @event.RecordId != default ? @event.RecordId : @event.ProductId;

            var productExists = _storage.Product.Any(c => c.Id == productId);
            if (productExists)
            {
                return;
            }

            var product = new Domain.Product(productId, @event.Name, @event.Code);
            _storage.Product.Add(product);
            _storage.SaveChanges();
        }

        public void Handle(ProductUpdatedEvent @event)
        {
            var productId = @event.RecordId != default ? @event.RecordId : @event.ProductId;

            var product = _storage.Product.Find(productId);
            if (product is not null)
            {
                product.Update(@event.Name, @event.Code);

                _storage.SaveChanges();
            }
            else
            {
                // A missing product is inserted on update, so the record exists whichever of the
                // two events arrives first.
                product = new Domain.Product(productId, @event.Name, @event.Code);
                _storage.Product.Add(product);
                _storage.SaveChanges();
            }
        }
    }
}
