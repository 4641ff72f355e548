/*
 * Keeps the local shop segments in step with segment-created and segment-updated integration
 * events. Both handlers first reduce the event's shop ids to those found in the local Shop set, so
 * ids of unknown shops are never stored. Create ignores a segment id that already exists. Update
 * falls back to creating the segment when it is missing, so an update that arrives before its
 * create still yields a segment.
 */
using Talneren.Loyalty.IntegrationEvents.Segments.ShopSegment;
using Talneren.Common.Events;
using System;
using System.Linq;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.ShopSegment
{
    public class ShopSegmentEventHandler : IIntegrationEventHandler<ShopSegmentCreatedEvent>, IIntegrationEventHandler<ShopSegmentUpdatedEvent>
    {
        private readonly IStorage _storage;

        public ShopSegmentEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ShopSegmentCreatedEvent @event)
        {
            // A repeated create event leaves the stored segment unchanged, including its name and
            // shop list.
            if (_storage.ShopSegment.Any(c => c.Id == @event.SegmentId))
            {
                return;
            }

            var shopIds = _storage.Shop.Where(c => @event.AddedIds.Contains(c.Id)).Select(c => c.Id).ToArray();

            var shopSegment = new Domain.ShopSegment(@event.SegmentId, @event.Name, @event.All, shopIds);

            _storage.ShopSegment.Add(shopSegment);
            _storage.SaveChanges();
        }

        public void Handle(ShopSegmentUpdatedEvent @event)
        {
            var existingShopSegment = _storage.ShopSegment.Find(@event.SegmentId);
            if (existingShopSegment != null)
            {
                existingShopSegment.Rename(@event.Name);
                if (!@event.All)
                {
                    // Works on a copy of the stored ids: known removed ids are dropped, known
                    // added ids are appended without duplicates, and the list is sorted before it
                    // is written back.
                    var shopIds = existingShopSegment.ShopIds.ToList();
                    var idsForDelete = _storage.Shop.Where(c => @event.RemovedIds.Contains(c.Id))
                        .Select(c => c.Id).ToArray();
                    foreach (var id in idsForDelete)
                    {
                        shopIds.Remove(id);
                    }

                    var idsForAdd = _storage.Shop.Where(c => @event.AddedIds.Contains(c.Id)).Select(c => c.Id)
                        .ToArray();
                    shopIds.AddUnique(idsForAdd);
                    shopIds.Sort();

                    existingShopSegment.UpdateShopIds(@event.All, shopIds.ToArray());
                }
                else
                {
                    // With All set, only the flag is updated; the stored shop ids are kept and the
                    // event's added and removed ids are ignored.
                    existingShopSegment.UpdateShopIds(@event.All, existingShopSegment.ShopIds);
                }

                _storage.SaveChanges();
            }
            else
            {

                var shopIds = _storage.Shop.Where(c => @event.AddedIds.Contains(c.Id)).Select(c => c.Id).ToArray();

                existingShopSegment = new Domain.ShopSegment(@event.SegmentId, @event.Name, @event.All, shopIds);

                _storage.ShopSegment.Add(existingShopSegment);
                _storage.SaveChanges();
            }
        }
    }
}
