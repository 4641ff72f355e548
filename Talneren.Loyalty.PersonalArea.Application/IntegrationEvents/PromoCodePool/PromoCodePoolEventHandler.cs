/*
 * Mirrors promo code pools from created and updated integration events. The id is RecordId unless
 * that holds its type's default, otherwise PoolId. Created inserts a pool only when none with that
 * id exists, so a repeated event is skipped. Updated passes the name and the two flags to
 * Pool.Update, or inserts the pool when it is missing.
 */
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Talneren.Loyalty.PersonalArea.Domain;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.PromoCodePool
{
    public class PromoCodePoolEventHandler : IIntegrationEventHandler<PromoCodePoolCreatedEvent>,
                                             IIntegrationEventHandler<PromoCodePoolUpdatedEvent>
    {
        private readonly IStorage _storage;

        public PromoCodePoolEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PromoCodePoolCreatedEvent @event)
        {
            var poolId = @event.RecordId != default ? @event.RecordId : @event.PoolId;

            var poolExists = _storage.PromoCodePool.Any(c => c.Id == poolId);
            if (poolExists)
            {
                return;
            }

            var pool = new Domain.PromoCodePool(poolId, @event.Name, @event.CanUseManyTimes, @event.IsLimitValidity);
            _storage.PromoCodePool.Add(pool);
            _storage.SaveChanges();
        }

        public void Handle(PromoCodePoolUpdatedEvent @event)
        {
            var poolId = @event.RecordId != default ? @event.RecordId : @event.PoolId;

            var pool = _storage.PromoCodePool.Find(poolId);
            if (pool is not null)
            {
                pool.Update(@event.Name, @event.CanUseManyTimes, @event.IsLimitValidity);
                _storage.SaveChanges();
            }
            else
            {
                // On update, a pool not yet stored is created from the update's name and flags, so
                // the promo code and promotion handlers that look pools up by id can find it.
                pool = new Domain.PromoCodePool(poolId, @event.Name, @event.CanUseManyTimes, @event.IsLimitValidity);
                _storage.PromoCodePool.Add(pool);
                _storage.SaveChanges();
            }
        }
    }
}
