/*
 * Holds a bonus-payment allowance as an integer range from AmountFrom to AmountTo, plus a
 * BonusPaymentBenefitType. Values are set only by the public constructor or by Empty, because the
 * setters are protected.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.AllowBonusPaymentBenefit
{
    /// <summary>
    /// Разрешить списание бонусов
    /// </summary>
    public class AllowBonusPayment
    {
        public AllowBonusPayment(int amountFrom, int amountTo, BonusPaymentBenefitType bonusPaymentType)
        {
            this.AmountFrom = amountFrom;
            this.AmountTo = amountTo;
            this.Type = bonusPaymentType;
        }

        public int AmountFrom { get; protected set; }
        public int AmountTo { get; protected set; }

        public BonusPaymentBenefitType Type { get; protected set; }
        

        /// <summary>
        /// Sets both bounds to 0 and leaves Type at the enum default, PercentOfPurchase.
        /// </summary>
        public static AllowBonusPayment Empty()
        {
            return new AllowBonusPayment
            {
                AmountFrom = 0,
                AmountTo = 0,
            };
        }

        protected AllowBonusPayment()
        {
            
        }
    }
}
