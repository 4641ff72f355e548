/*
 * Attaches one promo code pool to a promotion; the constructor copies the pool's Id into PoolId so
 * key and reference agree, and throws NullReferenceException on a null pool.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Позволяет прикрепить пулы промокодов к бонусным акциям
    /// </summary>
    public class PromoCodePoolInPromotion
    {
        public PromoCodePool Pool { get; protected set; }

        public Guid PoolId { get; protected set; }

        public PromoCodePoolInPromotion(PromoCodePool promoCodePool)
        {
            Pool = promoCodePool;
            PoolId = promoCodePool.Id;
        }

        protected PromoCodePoolInPromotion()
        {
        }
    }
}
