using System;

namespace Talneren.Loyalty.Processing.Domain;

/// <summary>
/// Пул промокодов для операций на чеках.
/// </summary>
public class PromoCodePool : BaseEntity
{
	/// <summary>
	/// Можно ли использовать промокод много раз.
	/// </summary>
	public bool CanUseManyTimes { get; set; }

	/// <summary>
	/// Ограничен ли срок действия промокодов в пуле.
	/// </summary>
	public bool IsLimitValidity { get; set; }

	/// <summary>
	/// This class only holds the flags; nothing here checks them when a code is used.
	/// </summary>
	public PromoCodePool(Guid id, bool canUseManyTimes, bool isLimitValidity)
	{
		Id = id;
		CanUseManyTimes = canUseManyTimes;
		IsLimitValidity = isLimitValidity;
	}

	protected PromoCodePool()
	{
	}
}
