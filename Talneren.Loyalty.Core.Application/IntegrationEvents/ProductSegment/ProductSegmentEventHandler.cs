/*
 * Mirrors product segments and their product membership rows from integration events, using
 * RecordId as the segment id unless it is Guid.Empty, then SegmentId. Creation stores only the
 * segment and is skipped for a known id. An update renames the segment, sets its All flag and,
 * when All is false, applies the removed and added product ids to its membership rows. When no
 * segment is stored, the update builds a new one with all the added ids.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Segments.ProductSegment;
using System;
using System.Linq;
using Model = Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.ProductSegment
{
    public class ProductSegmentEventHandler :
        IIntegrationEventHandler<ProductSegmentCreatedEvent>,
        IIntegrationEventHandler<ProductSegmentUpdatedEvent>
    {
        private readonly IStorage _storage;
        public ProductSegmentEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ProductSegmentCreatedEvent @event)
        {
            var segmentId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.SegmentId;
            if (_storage.ProductSegment.Any(c => c.Id == segmentId))
            {
                return;
            }
            var productSegment = new Model.ProductSegment(segmentId, @event.Name, @event.All);
            _storage.ProductSegment.Add(productSegment);
            _storage.SaveChanges();
        }

        public void Handle(ProductSegmentUpdatedEvent @event)
        {
            var segmentId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.SegmentId;
            var segment = _storage.ProductSegment.Find(segmentId);
            if (segment != null)
            {
                segment.Rename(@event.Name);
                segment.UpdateProductIds(@event.All);
                // When All is true the event's id lists are not read, and the membership rows are
                // left as they are.
                if (!@event.All)
                {
                    if (@event.RemovedIds.Length > 0)
                    {
                        // Scoping to segmentId keeps the same product's membership in other
                        // segments.
                        var removed = _storage.ProductInSegment
                            .Where(e => @event.RemovedIds.Contains(e.ProductId) && e.SegmentId == segmentId);
                        _storage.ProductInSegment.RemoveRange(removed);
                    }
                    if (@event.AddedIds.Length > 0)
                    {
                        // Only the ids already linked to this segment are needed, and they are
                        // read without tracking because these rows are not changed.
                        var productIds = _storage.ProductInSegment
                            .AsNoTracking()
                            .Where(e => @event.AddedIds.Contains(e.ProductId) && e.SegmentId == segmentId)
                            .Select(e => e.ProductId).ToList();
                        productIds.Sort();
                        foreach (var item in @event.AddedIds)
                        {
                            // Ids that are already linked are skipped so no duplicate membership
                            // row is added; for stored [A, C] and AddedIds [A, B], only B gets a
                            // row.
                            if (productIds.BinarySearch(item) >= 0)
                            {
                                continue;
                            }
                            _storage.ProductInSegment.Add(new ProductInSegment(item, segmentId));
                        }
                    }
                }
                _storage.SaveChanges();
            }
            else
            {
                segment = new Model.ProductSegment(segmentId, @event.Name, @event.All);
                _storage.ProductSegment.Add(segment);
                // RemovedIds is not read here, since a new segment has no stored rows yet.
                foreach (var item in @event.AddedIds)
                {
                    _storage.ProductInSegment.Add(new ProductInSegment(item, segmentId));
                }
                _storage.SaveChanges();
            }
        }
    }
}
