/*
 * Describes a bonus accrual of one bonus type, either a constant amount or a percentage, together
 * with when the bonus activates and when it expires. Each public constructor fixes AmountType and
 * puts the result of Empty() into the charge kind it does not use. CanApplyForPurchase decides
 * whether the accrual fits a purchase: constant charges and whole-purchase percentages always fit,
 * while segment percentages need at least one purchased product in the segment.
 */
using System;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public class ChargeBonus : IValueObject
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
        /// Constant charge; bonusType must not be null, since its Id is read.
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
        /// Percentage charge; bonusType must not be null, since its Id is read.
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
        /// Builds an inert charge: zero amount, active now from the purchase date, no expiry.
        /// BonusType stays null and AmountType defaults to Percent, so CanApplyForPurchase on it
        /// looks at PercentCharge.Type.
        /// </summary>
        public static ChargeBonus Empty()
        {
            return new ChargeBonus
            {
                Activation = BonusActivation.Now(DateType.Purchase),
                Expiration = BonusExpiration.NoExpire(),
                ConstCharge = ConstCharge.Empty(),
                PercentCharge = PercentCharge.Empty(),
                Amount = 0
            };
        }

        protected ChargeBonus()
        { }

        /// <summary>
        /// The storage is consulted only for segment-targeted percentage charges; every other known
        /// case answers without it.
        /// </summary>
        public bool CanApplyForPurchase(Purchase purchase, IProductInSegmentStorage productInSegmentStorage)
        {
            switch (AmountType)
            {
                case AmountType.Percent:
                    switch (PercentCharge.Type)
                    {
                        case TargetType.ForPurchase:
                            return true;
                        case TargetType.ForSegment:
                            // Returns true at the first product found in the segment, so a
                            // purchase with no products yields false.
                            foreach (var product in purchase.Products)
                            {
                                if (PercentCharge.ProductSegment.ContainsProduct(product.Product, productInSegmentStorage))
                                    return true;
                            }

                            return false;
                        default:
                            return false;
                    }

                case AmountType.Const:
                    return true;
                default:
                    return false;
            }
        }
    }
}
