/*
 * A payment of an amount with a payment type and, optionally, a bonus type.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class Payment : BaseEntity
{
    public PaymentType Type { get; protected set; }
    public BonusType? BonusType { get; protected set; }
    public Guid? BonusTypeId { get; protected set; }
    public double Amount { get; protected set; }

    /// <summary>
    /// Stores the bonus type reference but leaves BonusTypeId unset; only the bonus overload copies
    /// the id.
    /// </summary>
    public Payment(PaymentType type, double amount, BonusType bonusType)
    {
        Type = type;
        BonusType = bonusType;
        Amount = amount;
    }

    /// <summary>
    /// Sets the type to Bonus and copies the bonus type's id.
    /// </summary>
    public Payment(BonusType bonusType, double amount)
    {
        Type = PaymentType.Bonus;
        BonusType = bonusType;
        BonusTypeId = bonusType.Id;
        Amount = amount;
    }

    protected Payment()
    {
    }
}
