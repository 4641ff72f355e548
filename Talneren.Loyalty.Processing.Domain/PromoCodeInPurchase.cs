using System;

namespace Talneren.Loyalty.Processing.Domain;

/// <summary>
/// Промокод, который фигурирует в покупке.
/// </summary>
public class PromoCodeInPurchase
{
	/// <summary>
	/// Промокод.
	/// </summary>
	public PromoCode PromoCode { get; protected set; } = null!;

	public Guid PromoCodeId { get; protected set; }

	/// <summary>
	/// Copies the promo code Id with the reference so link and key agree.
	/// </summary>
	public PromoCodeInPurchase(PromoCode promoCode)
	{
		PromoCode = promoCode;
		PromoCodeId = promoCode.Id;
	}

	protected PromoCodeInPurchase()
	{
	}
}
