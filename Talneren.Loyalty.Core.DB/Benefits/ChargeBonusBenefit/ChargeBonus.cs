/*
 * A bonus charge: an amount of one bonus type, given either as a constant or as a percent, with
 * activation and expiration rules. Each constructor sets AmountType from the overload chosen. It
 * also fills the unused charge variant with its Empty value, so after either constructor both
 * ConstCharge and PercentCharge are non-null.
 */
using System;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit
{
    public class ChargeBonus
    {
        public double Amount { get; protected set; }
        public BonusType BonusType { get; set; }
        public Guid? BonusTypeId { get; protected set; }
        public AmountType AmountType { get; protected set; }
        public BonusActivation Activation { get; protected set; }
        public BonusExpiration Expiration { get; protected set; }
        public ConstCharge ConstCharge { get; protected set; }
        public PercentCharge PercentCharge { get; protected set; }

        /// <summary>
        /// Const variant: bonusType must be non-null, because its Id is read.
        /// </summary>
        public ChargeBonus(double amount, BonusType bonusType, ConstCharge constCharge,
            BonusActivation activation, BonusExpiration expiration)
        {
            Amount = amount;
            BonusType = bonusType;
            BonusTypeId = bonusType.Id;
            AmountType = AmountType.Const;
            ConstCharge = constCharge;
            PercentCharge = PercentCharge.Empty();
            Activation = activation;
            Expiration = expiration;
        }
        
        /// <summary>
        /// Percent variant: ConstCharge gets its Empty value instead of the caller's.
        /// </summary>
        public ChargeBonus(double amount, BonusType bonusType, PercentCharge percentCharge,
            BonusActivation activation, BonusExpiration expiration)
        {
            Amount = amount;
            BonusType = bonusType;
            BonusTypeId = bonusType.Id;
            AmountType = AmountType.Percent;
            ConstCharge = ConstCharge.Empty();
            PercentCharge = percentCharge;
            Activation = activation;
            Expiration = expiration;
        }

        /// <summary>
        /// Placeholder with amount 0, activation at purchase and no expiry. BonusType and its Id
        /// stay null, and AmountType keeps its enum default, Percent.
        /// </summary>
        public static ChargeBonus Empty()
        {
            return new ChargeBonus
            {
                Activation = BonusActivation.Now(DateType.Purchase),
                Expiration = BonusExpiration.NoExpire(),
                ConstCharge = Benefits.ChargeBonusBenefit.ConstCharge.Empty(),
                PercentCharge = Benefits.ChargeBonusBenefit.PercentCharge.Empty(),
                Amount = 0,
            };
        }

        protected ChargeBonus()
        {
        }
    }
}
