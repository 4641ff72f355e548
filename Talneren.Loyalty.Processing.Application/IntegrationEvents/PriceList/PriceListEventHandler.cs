/*
 * Mirrors price lists and their per-product prices from integration events. An update for a known
 * list renames it and upserts each changed price, matching on the pair of list and product. An
 * update for an unknown list creates the list and adds prices for its products. In both paths,
 * prices for products not yet stored are skipped and are not retried. A delete removes one price
 * row only when the list, the product and the row all exist.
 */
using Talneren.Loyalty.IntegrationEvents.PriceList;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.PriceList
{
    public class PriceListEventHandler : IIntegrationEventHandler<PriceListUpdatedEvent>, IIntegrationEventHandler<ProductPriceDeletedEvent>
    {
        private readonly IStorage _storage;

        public PriceListEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PriceListUpdatedEvent @event)
        {
            var priceList = _storage.PriceList.FirstOrDefault(l => l.Id == @event.RecordId);

            if(priceList != null)
            {
                priceList.Rename(@event.Name);

                if(@event.ChangedPrices.Length > 0)
                {
                    foreach(var productPrice in @event.ChangedPrices)
                    {
                        // Each changed price costs a product query and, for known products, a
                        // price query.
                        var product = _storage.Product.FirstOrDefault(p => p.Id == productPrice.ProductId);

                        if(product != null)
                        {
                            var price = _storage.ProductPrice.
                                FirstOrDefault(p => p.PriceListId == priceList.Id && p.ProductId == product.Id);

                            if(price != null)
                            {
                                // The price row is a tracked entity, so changing it here is
                                // enough; SaveChanges below writes it.
                                price.Price = productPrice.Price;
                            }
                            else
                            {
                                _storage.ProductPrice.Add(new ProductPrice(product.Id, priceList.Id, productPrice.Price));
                            }
                        }
                    }
                }

                _storage.SaveChanges();
                return;
            }

            // Reached when the update arrives before the list exists, so it works as a create.
            priceList = new Domain.PriceList(@event.RecordId, @event.Name);
            _storage.PriceList.Add(priceList);

            foreach(var productPrice in @event.ChangedPrices)
            {
                var product = _storage.Product.FirstOrDefault(p => p.Id == productPrice.ProductId);

                if(product != null)
                {
                    // A new list has no stored prices yet, so rows are added without looking for
                    // existing ones.
                    _storage.ProductPrice.Add(new ProductPrice(product.Id, priceList.Id, productPrice.Price));
                }
            }

            _storage.SaveChanges();
        }

        public void Handle(ProductPriceDeletedEvent @event)
        {
            var priceList = _storage.PriceList.FirstOrDefault(l => l.Id == @event.PriceListId);

            if(priceList != null)
            {
                // The list and the product are loaded only to confirm they exist; the price row is
                // then matched on both of their ids.
                var product = _storage.Product.FirstOrDefault(p => p.Id == @event.ProductId);

                if(product != null)
                {
                    var productPrice = _storage.ProductPrice.
                        FirstOrDefault(e => e.ProductId == product.Id && e.PriceListId == priceList.Id);

                    if(productPrice != null)
                    {
                        _storage.ProductPrice.Remove(productPrice);
                        _storage.SaveChanges();
                    }
                }
            }
        }
    }
}
