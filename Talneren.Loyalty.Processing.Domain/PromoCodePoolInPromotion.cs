/*
 * Links a promo code pool to a promotion, copying the pool's id from the given pool so the
 * reference and the id match.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class PromoCodePoolInPromotion
{
	/// <summary>
	/// Пул промокодов.
	/// </summary>
	public PromoCodePool Pool { get; protected set; } = null!;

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
