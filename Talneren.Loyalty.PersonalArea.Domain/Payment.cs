/*
 * One payment line of a purchase: a payment type, an amount and, for bonus payments, the bonus
 * type used.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Payment : BaseEntity
    {
        public PaymentType Type { get; protected set; }

        public BonusType BonusType { get; protected set; }

        public Guid? BonusTypeId { get; protected set; }

        public double Amount { get; protected set; }

        /// <summary>
        /// The first two constructors take any type and do not read bonusType, so it may be null;
        /// they leave BonusTypeId unset.
        /// </summary>
        public Payment(PaymentType type, double amount, BonusType bonusType)
        {
            Id = Guid.NewGuid();
            Type = type;
            BonusType = bonusType;
            Amount = amount;
        }

        public Payment(Guid id, PaymentType type, double amount, BonusType bonusType)
        {
            Id = id;
            Type = type;
            BonusType = bonusType;
            Amount = amount;
        }

        /// <summary>
        /// Fixes Type to Bonus and copies bonusType.Id into BonusTypeId, so bonusType must not be
        /// null.
        /// </summary>
        public Payment(BonusType bonusType, double amount)
        {
            Id = Guid.NewGuid();
            Type = PaymentType.Bonus;
            BonusType = bonusType;
            BonusTypeId = bonusType.Id;
            Amount = amount;
        }

        protected Payment() { }
    }

    public enum PaymentType
    {
        Cash = 0,

        CreditCard = 1,

        Bonus = 2,

        GiftCard = 3,

        PromoGiftCard = 4,

        PaymentOrder = 5,
    }
}
