/*
 * Mirrors promo code pools with their two usage flags. A create adds a pool only when its id is
 * new. An update overwrites both flags on a stored pool. If the pool is missing, the update
 * creates it with those flags, so an update that comes before its create still leaves the pool
 * stored.
 */
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.PromoCodePool
{
    public class PromoCodePoolEventHandler : IIntegrationEventHandler<PromoCodePoolCreatedEvent>, IIntegrationEventHandler<PromoCodePoolUpdatedEvent>
    {
        private readonly IStorage _storage;

        public PromoCodePoolEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PromoCodePoolCreatedEvent @event)
        {
            // A known id makes a repeated create event a no-op.
            var poolExists = _storage.PromoCodePool.Any(c => c.Id == @event.PoolId);

            if (poolExists)
            {
                return;
            }

            var newPool = new Domain.PromoCodePool(@event.PoolId, @event.CanUseManyTimes, @event.IsLimitValidity);
            _storage.PromoCodePool.Add(newPool);
            _storage.SaveChanges();
        }

        public void Handle(PromoCodePoolUpdatedEvent @event)
        {
            // The null-forgiving operator only silences nullable warnings; it changes nothing at
            // run time.
            var pool = _storage.PromoCodePool!.FirstOrDefault(p => p.Id == @event.PoolId);
            
            if(pool != null)
            {
                // Both flags are overwritten from the event; neither keeps its old value.
                pool.CanUseManyTimes = @event.CanUseManyTimes;
                pool.IsLimitValidity = @event.IsLimitValidity;

                _storage.SaveChanges();
                return;
            }

            pool = new Domain.PromoCodePool(@event.PoolId, @event.CanUseManyTimes, @event.IsLimitValidity);
            _storage.PromoCodePool.Add(pool);
            _storage.SaveChanges();
        }
    }
}
