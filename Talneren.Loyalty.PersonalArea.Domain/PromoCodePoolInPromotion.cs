/*
 * Links one promo code pool to a promotion, copying the pool's Id into PoolId, so the pool
 * argument must not be null.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class PromoCodePoolInPromotion
    {
        public PromoCodePool Pool { get; protected set; }

        public Guid PoolId { get; protected set; }

        public PromoCodePoolInPromotion(PromoCodePool promoCodePool)
        {
            Pool = promoCodePool;
            PoolId = promoCodePool.Id;
        }

        protected PromoCodePoolInPromotion() { }
    }
}
