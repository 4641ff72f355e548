/*
 * A bonus type identified by a code, with a flag that allows refunds and is false by default.
 */
using System;

using Talneren.Loyalty.Processing.Domain.Exceptions;

namespace Talneren.Loyalty.Processing.Domain;

public class BonusType : BaseEntity
{
	public string Code { get; set; } = null!;
	public bool AllowRefunds { get; set; }

    public BonusType(Guid id, string code, bool allowRefunds = false)
	{
		Id = id;
		Code = code;
		AllowRefunds = allowRefunds;
	}

	/// <summary>
	/// Creates a new identifier instead of taking one.
	/// </summary>
	public BonusType(string code, bool allowRefunds = false)
	{
		Id = Guid.NewGuid();
		Code = code;
		AllowRefunds = allowRefunds;
	}

	protected BonusType() { }

}
