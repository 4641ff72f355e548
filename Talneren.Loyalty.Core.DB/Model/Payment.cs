using System;
using Talneren.Loyalty.Core.DB.Enums;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Информация о методах оплаты
    /// </summary>
    public class Payment : BaseEntity
    {
        /// <summary>
        /// Тип используемого метода оплаты
        /// </summary>
        public PaymentType Type { get; protected set; }
        public BonusType BonusType { get; protected set; }
        public Guid? BonusTypeId { get; protected set; }

        /// <summary>
        /// Сумма, уплаченная с помощью используемого метода оплаты
        /// </summary>
        public double Amount { get; protected set; }

        /// <summary>
        /// BonusTypeId is not assigned by this constructor. A null bonusType is stored as given.
        /// </summary>
        public Payment(Guid id, PaymentType type, double amount, BonusType bonusType)
        {
            Id = id;
            Type = type;
            BonusType = bonusType;
            Amount = amount;
        }

        /// <summary>
        /// Kept for EF Core to create instances when it loads payments owned by a purchase.
        /// </summary>
        protected Payment()
        {
        }

    }
}
