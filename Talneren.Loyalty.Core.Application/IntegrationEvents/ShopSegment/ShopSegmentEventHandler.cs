/*
 * Applies shop-segment create and update events to storage. The segment id is taken from the
 * event's RecordId, or from SegmentId when RecordId is empty. A create is skipped when a segment
 * with that id exists, so a repeated event adds nothing. An update renames an existing segment
 * and, unless it covers all shops, removes the event's removed ids and merges in its added ids; an
 * update for an unknown id creates the segment from the event instead. Each path calls SaveChanges
 * right after its change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Segments.ShopSegment;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.ShopSegment
{
    public class ShopSegmentEventHandler : IIntegrationEventHandler<ShopSegmentCreatedEvent>,
        IIntegrationEventHandler<ShopSegmentUpdatedEvent>
    {
        private readonly IStorage _storage;
        
        public ShopSegmentEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Обработка события по созданию сегмента торговых точек
        /// </summary>
        public void Handle(ShopSegmentCreatedEvent @event)
        {
            var idShopSegment = @event.RecordId != Guid.Empty
                ? @event.RecordId
                : @event.SegmentId;

            if (_storage.ShopSegment.Any(c => c.Id == idShopSegment))
                return;
            
            var shopSegment = new DB.Model.ShopSegment(idShopSegment, @event.Name, @event.All, @event.AddedIds);
            
            _storage.ShopSegment.Add(shopSegment);
            _storage.SaveChanges();
        }

        /// <summary>
        /// Обработка события по обновлению сегмента торговых точек
        /// </summary>
        public void Handle(ShopSegmentUpdatedEvent @event)
        {
            var idShopSegment = @event.RecordId != Guid.Empty
                ? @event.RecordId
                : @event.SegmentId;
            
            var shopSegment = _storage.ShopSegment.Find(idShopSegment);
            
            if (shopSegment != null)
            {
                shopSegment.Rename(@event.Name);

                if (!@event.All)
                {
                    // Copies the stored ids into a list so the removals and insertions below work
                    // on the copy, not on the segment's array.
                    var shopIds = new List<Guid>(shopSegment.ShopIds);
                    
                    foreach (var id in @event.RemovedIds)
                    {
                        shopIds.Remove(id);
                    }
                    // Removals run first, so an id that appears in both the removed and added
                    // lists ends up present.
                    shopIds.AddUnique(@event.AddedIds);
                    
                    shopIds.Sort();
                    shopSegment.UpdateShopIds(@event.All, shopIds.ToArray());                
                }
                else
                {
                    // With All set, the stored ids are written back unchanged and only the flag
                    // changes.
                    shopSegment.UpdateShopIds(@event.All, shopSegment.ShopIds);
                }
                
                _storage.SaveChanges();
                return;
            }
            
            // With no stored segment, the update acts as a create, and its added ids become the
            // full shop list.
            shopSegment = new DB.Model.ShopSegment(idShopSegment, @event.Name, @event.All, @event.AddedIds);
            
            _storage.ShopSegment.Add(shopSegment);
            _storage.SaveChanges();
        }
    }
}
