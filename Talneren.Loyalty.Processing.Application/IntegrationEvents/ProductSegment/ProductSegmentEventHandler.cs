/*
 * Keeps product segments and their product membership rows in line with segment events. Create
 * adds the segment row once per id. Update renames the segment and sets its all-products flag; for
 * a segment that doesn't cover all products, it deletes the removed memberships and inserts the
 * added ones. Only ids of stored products are used. An update for a segment not yet stored builds
 * it together with memberships for its added ids. One SaveChanges call at the end of each handler
 * writes all of its changes together.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.Segments.ProductSegment;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.ProductSegment
{
    public class ProductSegmentEventHandler : IIntegrationEventHandler<ProductSegmentCreatedEvent>, IIntegrationEventHandler<ProductSegmentUpdatedEvent>
    {
        private readonly IStorage _storage;

        public ProductSegmentEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ProductSegmentCreatedEvent @event)
        {
            // A known id means the segment was already created, so the event is skipped.
            var segmentExists = _storage.ProductSegment.Any(c => c.Id == @event.SegmentId);

            if (segmentExists)
            {
                return;
            }

            var segment = new Domain.ProductSegment(@event.SegmentId, @event.Name, @event.All);
            _storage.ProductSegment.Add(segment);
            _storage.SaveChanges();
        }

        public void Handle(ProductSegmentUpdatedEvent @event)
        {
            var segment = _storage.ProductSegment.Find(@event.SegmentId);

            if (segment != null)
            {
                segment.Rename(@event.Name);
                segment.UpdateProductIds(@event.All);

                // With All set, the membership lists play no part and the existing rows stay as
                // they are.
                if (!@event.All)
                {
                    if (@event.RemovedIds.Length > 0)
                    {
                        // Removed ids are first reduced to products that exist in storage before
                        // their rows in this segment are deleted.
                        var removedIds = _storage.Product
                            .AsNoTracking()
                            .Where(c => @event.RemovedIds.Contains(c.Id))
                            .Select(c => c.Id)
                            .ToList();

                        var removedProducts = _storage.ProductInSegment
                            .Where(e => removedIds.Contains(e.ProductId) && e.SegmentId == @event.SegmentId);

                        _storage.ProductInSegment.RemoveRange(removedProducts);
                    }

                    if (@event.AddedIds.Length > 0)
                    {
                        var addedIds = _storage.Product
                            .AsNoTracking()
                            .Where(c => @event.AddedIds.Contains(c.Id))
                            .Select(c => c.Id)
                            .ToList();

                        // Existing memberships among the added products are fetched and sorted so
                        // BinarySearch can test each id. For added [2,4] with 4 already a member,
                        // only 2 gets a new row.
                        var addedIdsInSegment = _storage.ProductInSegment
                            .AsNoTracking()
                            .Where(e => addedIds.Contains(e.ProductId) && e.SegmentId == @event.SegmentId)
                            .Select(e => e.ProductId)
                            .ToList();

                        addedIdsInSegment.Sort();

                        foreach (var id in addedIds)
                        {
                            if (addedIdsInSegment.BinarySearch(id) < 0)
                            {
                                _storage.ProductInSegment.Add(new ProductInSegment(id, @event.SegmentId));
                            }
                        }
                    }
                }

                _storage.SaveChanges();
                return;
            }

            // Reached when an update comes first; RemovedIds plays no part, and added products are
            // inserted even when All is true.
            segment = new Domain.ProductSegment(@event.SegmentId, @event.Name, @event.All);
            _storage.ProductSegment.Add(segment);

            var existingIds = _storage.Product
                .AsNoTracking()
                .Where(c => @event.AddedIds.Contains(c.Id))
                .Select(c => c.Id)
                .ToList();

            // Every pair is new, because the segment was only just added.
            foreach(var id in existingIds)
            {
                _storage.ProductInSegment.Add(new ProductInSegment(id, @event.SegmentId));
            }

            _storage.SaveChanges();
        }
    }
}
