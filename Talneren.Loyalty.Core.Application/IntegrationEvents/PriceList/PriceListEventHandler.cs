/*
 * Keeps a local copy of price lists and their per-product prices in step with integration events.
 * An update event renames a stored list and merges its changed prices into the stored rows. If the
 * list is not stored yet, the update creates it with all its prices, so a missed creation is
 * recovered. A delete event removes one product's price from one list. Each handler stages its
 * changes on the shared storage and commits them with one SaveChanges call.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.PriceList;
using System;
using System.Collections.Generic;
using System.Linq;
using Model = Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.PriceList
{
    public class PriceListEventHandler :
        IIntegrationEventHandler<PriceListUpdatedEvent>,
        IIntegrationEventHandler<ProductPriceDeletedEvent>
    {
        private readonly IStorage _storage;
        public PriceListEventHandler(IStorage storage)
        {
            _storage = storage;
        }
     
        public void Handle(PriceListUpdatedEvent @event)
        {
            // A missing list is not treated as an error; the else branch builds it from the event.
            var priceList = _storage.PriceList.Find(@event.RecordId);
            if (priceList != null)
            {
                priceList.Rename( @event.Name);
                // An empty change set skips the price query, so only the rename is saved.
                if (@event.ChangedPrices.Length > 0)
                {
                    var changedIds = @event.ChangedPrices.Select(e => e.ProductId).ToArray();
                    var changedPrices = _storage.ProductPrice
                        .Where(e => changedIds.Contains(e.ProductId) && e.PriceListId == priceList.Id)
                        .ToList();
                    // Sorting lets the BinarySearch below find rows, and ids is built from the
                    // sorted list, so an index in ids is the same index in changedPrices. Example:
                    // stored rows for products C and A with event items A and D give ids [A, C]; A
                    // is found at 0 and its price is updated, while D is not found and gets a new
                    // row.
                    changedPrices.Sort((p1, p2) => p1.ProductId.CompareTo(p2.ProductId));
                    var ids = changedPrices.Select(e => e.ProductId).ToList();
                    foreach (var item in @event.ChangedPrices)
                    {
                        var index = ids.BinarySearch(item.ProductId);
                        if (index >= 0)
                        {
                            // The row was loaded from storage, so it is changed in place and needs
                            // no Add.
                            changedPrices[index].Price = item.Price;
                        }
                        else
                        {
                            _storage.ProductPrice.Add(
                                new ProductPrice(item.ProductId, priceList.Id, item.Price));
                        }
                    }
                }
            }
            else
            {
                priceList = new Model.PriceList(@event.RecordId, @event.Name);
                _storage.PriceList.Add(priceList);
                foreach (var item in @event.ChangedPrices)
                {
                    _storage.ProductPrice.Add(
                        new ProductPrice(item.ProductId, priceList.Id, item.Price));
                }
            }
            _storage.SaveChanges();
        }

        public void Handle(ProductPriceDeletedEvent @event)
        {
            // The match uses both keys, so the same product's price in other lists is kept; a
            // missing row makes the event a no-op with nothing saved.
            var item = _storage.ProductPrice
                .FirstOrDefault(e => e.ProductId == @event.ProductId && e.PriceListId == @event.PriceListId);
            if (item != null)
            {
                _storage.ProductPrice.Remove(item);
                _storage.SaveChanges();
            }
        }
    }
}
