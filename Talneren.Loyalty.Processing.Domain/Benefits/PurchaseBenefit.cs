/*
 * Binds one benefit of a promotion to the conditions that trigger it. The benefit is one of four
 * kinds: discount, bonus charge, permission to pay with bonuses, or fixed price. Each constructor
 * sets Type and fills the other three slots with their Empty placeholders, so every slot holds an
 * object and callers read the slot that matches Type. IsGiftDiscountForSet lets
 * PossibleDiscountService pick out gift-for-set discounts.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.FixedPriceBenefit;

namespace Talneren.Loyalty.Processing.Domain.Benefits
{
    public class PurchaseBenefit: BaseEntity
    {
        public Promotion Promotion { get; protected set; }
        
        public BenefitType Type { get; protected set; }
        
        public Discount Discount { get; protected set;  }
        
        public ChargeBonus ChargeBonus { get; protected set; }
        
        public AllowBonusPaymentParams AllowBonusPaymentParams { get; protected set; }
        
        public FixedPrice FixedPrice { get; protected set; }

        public IList<BenefitCondition> Conditions { get; protected set; }

        /// <summary>
        /// Discount benefit; the bonus charge, bonus payment and fixed price slots get empty
        /// values.
        /// </summary>
        public PurchaseBenefit(Discount discount, IList<BenefitCondition> conditions)
        {
            Type = BenefitType.Discount;
            Discount = discount;
            Conditions = conditions;
            ChargeBonus = ChargeBonus.Empty();
            AllowBonusPaymentParams = AllowBonusPaymentParams.Empty();
            FixedPrice = FixedPrice.Empty();
        }
        
        public PurchaseBenefit(ChargeBonus chargeBonus,  IList<BenefitCondition> conditions)
        {
            Type = BenefitType.ChargeBonus;
            ChargeBonus = chargeBonus;
            Conditions = conditions;
            Discount = Discount.Empty();
            AllowBonusPaymentParams = AllowBonusPaymentParams.Empty();
            FixedPrice = FixedPrice.Empty();
        }
        
        public PurchaseBenefit(AllowBonusPaymentParams allowBonusPaymentParamsParams,  IList<BenefitCondition> conditions)
        {
            Type = BenefitType.AllowBonusPayment;
            AllowBonusPaymentParams = allowBonusPaymentParamsParams;
            Conditions = conditions;
            Discount = Discount.Empty();
            ChargeBonus = ChargeBonus.Empty();
            FixedPrice = FixedPrice.Empty();
        }
        
        public PurchaseBenefit(FixedPrice fixedPrice,  IList<BenefitCondition> conditions)
        {
            Type = BenefitType.FixedPrice;
            AllowBonusPaymentParams = AllowBonusPaymentParams.Empty();
            Conditions = conditions;
            Discount = Discount.Empty();
            ChargeBonus = ChargeBonus.Empty();
            FixedPrice = fixedPrice;
        }

        protected PurchaseBenefit()
        {
        }
        
        /// <summary>
        /// A gift for a set is a discount benefit with amount 100 within 0.01, a product quantity
        /// other than the all-products value, a segment target, and a first condition that also
        /// targets a segment. AmountType is not checked. Example: Amount 99.995, ProductQuantity 1
        /// on a segment, first condition on a segment passes; Amount 99.9 fails. Conditions.Count
        /// is tested before Conditions[0] is read.
        /// </summary>
        public bool IsGiftDiscountForSet()
        {
            return this.Type == BenefitType.Discount 
                   && Math.Abs(Discount.Amount - 100) < 0.01 
                   && !Discount.OnAllProducts()
                   && Discount.TargetType == TargetType.ForSegment
                   && Conditions.Count > 0 
                   && Conditions[0].TargetType == TargetType.ForSegment;
        }

    }
}
