using System;

namespace Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit
{
    /// <summary>
    /// Настройки начисления бонусов
    /// </summary>
    public class ChargeBonusParameters: IValueObject
    {
        /// <summary>
        /// No argument is checked, and activation or expire may arrive as null.
        /// </summary>
        public ChargeBonusParameters(int amount, ChargeType type, BonusActivation activation, BonusExpiration expire)
        {
            this.Amount = amount;
            this.Type = type;
            this.Activation = activation;
            this.Expiration = expire;
        }

        /// <summary>
        /// Кол-во начисляемых бонусов
        /// </summary>
        public int Amount { get; protected set; }

        /// <summary>
        /// Тип начисления
        /// </summary>
        public ChargeType Type { get; protected set; }

        /// <summary>
        /// Настройки активации начисленных бонусов
        /// </summary>
        public BonusActivation Activation { get; protected set; }

        /// <summary>
        /// Настройки срока окончания действия начисленных бонусов
        /// </summary>
        public BonusExpiration Expiration { get; protected set; }

        /// <summary>
        /// Параметры выделения бонусов не настроеных
        /// </summary>
        /// <returns></returns>
        public static ChargeBonusParameters Empty()
        {
            // Amount is 0 and Type stays at its default, PercentOfPurchase. Activation and
            // Expiration are given immediate and no-expiry values, so neither is null here.
            return new ChargeBonusParameters
            {
                 Activation = Domain.ChargeBonusBenefit.BonusActivation.ActivateNow(),
                 Expiration = Domain.ChargeBonusBenefit.BonusExpiration.NoExpire(),
                 Amount = 0
            };
        }

        protected ChargeBonusParameters()
        {
            
        }
    }
}
