/*
 * Mirrors promo code pools and their usage flags from integration events, keyed by RecordId or,
 * when that is Guid.Empty, by PoolId. Creation is skipped for a pool that is already stored.
 * Update changes the stored flags or creates the pool when it is missing.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using System;
using System.Linq;
using Model = Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.PromoCodePool
{
    public class PromoCodePoolEventHandler :
        IIntegrationEventHandler<PromoCodePoolCreatedEvent>,
        IIntegrationEventHandler<PromoCodePoolUpdatedEvent>
    {
        private readonly IStorage _storage;
        public PromoCodePoolEventHandler(IStorage storage)
        {
            _storage = storage;
        }
        public void Handle(PromoCodePoolCreatedEvent @event)
        {
            var promoCodePoolId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PoolId;
            // A redelivered creation event leaves the stored pool unchanged, including its
            // IsReferral flag.
            if (_storage.PromoCodePool.Any(c => c.Id == promoCodePoolId))
            {
                return;
            }
            var promoCodePool = new Model.PromoCodePool(
                promoCodePoolId,
                @event.CanUseManyTimes,
                @event.IsLimitValidity,
                @event.IsReferral);
            _storage.PromoCodePool.Add(promoCodePool);
            _storage.SaveChanges();
        }

        public void Handle(PromoCodePoolUpdatedEvent @event)
        {
            var promoCodePoolId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PoolId;
            var promoCodePool = _storage.PromoCodePool.Find(promoCodePoolId);
            if (promoCodePool != null)
            {
                // Only CanUseManyTimes and IsLimitValidity are updated, so IsReferral keeps its
                // stored value.
                promoCodePool.CanUseManyTimes = @event.CanUseManyTimes;
                promoCodePool.IsLimitValidity = @event.IsLimitValidity;
                _storage.SaveChanges();
            }
            else
            {
                // This path uses the three-argument constructor, so, unlike in the creation
                // handler, no IsReferral value is passed.
                promoCodePool = new Model.PromoCodePool(
                    promoCodePoolId,
                    @event.CanUseManyTimes,
                    @event.IsLimitValidity);
                _storage.PromoCodePool.Add(promoCodePool);
                _storage.SaveChanges();
            }
        }
    }
}
