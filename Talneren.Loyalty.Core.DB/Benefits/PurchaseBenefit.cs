/*
 * A promotion benefit of one of four kinds, together with its conditions. Each public constructor
 * sets Type to the kind given and fills the other three payload properties with their Empty
 * values. After a public constructor no payload is null, and the ones not matching Type are
 * placeholders. The conditions list is kept by reference, so later changes to the caller's list
 * show here.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.Core.DB.Benefits.Conditions;
using Talneren.Loyalty.Core.DB.Benefits.DiscountBenefit;
using Talneren.Loyalty.Core.DB.Benefits.FixedPriceBenefit;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Benefits
{
    public class PurchaseBenefit : BaseEntity
    {
        public Promotion Promotion { get; protected set; }
        public BenefitType Type { get; protected set; }
        public Discount Discount { get; protected set; }
        public ChargeBonus ChargeBonus { get; protected set; }
        public AllowBonusPaymentParams AllowBonusPaymentParams { get; protected set; }
        public FixedPrice FixedPrice { get; protected set; }
        public IList<BenefitCondition> Conditions { get; protected set; }
        
        /// <summary>
        /// Discount kind: the discount and conditions are stored as given, nulls included.
        /// </summary>
        public PurchaseBenefit(Discount discount,
            IList<BenefitCondition> conditions)
        {
            Type = BenefitType.Discount;
            Discount = discount;
            Conditions = conditions;
            ChargeBonus = ChargeBonus.Empty();
            AllowBonusPaymentParams = AllowBonusPaymentParams.Empty();
            FixedPrice = FixedPrice.Empty();
        }

        public PurchaseBenefit(ChargeBonus chargeBonus,
            IList<BenefitCondition> conditions)
        {
            Type = BenefitType.ChargeBonus;
            ChargeBonus = chargeBonus;
            Conditions = conditions;
            Discount = Discount.Empty();
            AllowBonusPaymentParams = AllowBonusPaymentParams.Empty();
            FixedPrice = FixedPrice.Empty();
        }

        public PurchaseBenefit(AllowBonusPaymentParams allowBonusPaymentParamsParams,
            IList<BenefitCondition> conditions)
        {
            Type = BenefitType.AllowBonusPayment;
            AllowBonusPaymentParams = allowBonusPaymentParamsParams;
            Conditions = conditions;
            Discount = Discount.Empty();
            ChargeBonus = ChargeBonus.Empty();
            FixedPrice = FixedPrice.Empty();
        }

        /// <summary>
        /// Fixed-price kind: same pattern, with fixedPrice as the live payload.
        /// </summary>
        public PurchaseBenefit(FixedPrice fixedPrice, IList<BenefitCondition> conditions)
        {
            Type = BenefitType.FixedPrice;
            AllowBonusPaymentParams = AllowBonusPaymentParams.Empty();
            Conditions = conditions;
            Discount = Discount.Empty();
            ChargeBonus = ChargeBonus.Empty();
            FixedPrice = fixedPrice;
        }

        /// <summary>
        /// Leaves every payload and Conditions null, and only derived classes or reflection can
        /// call it.
        /// </summary>
        protected PurchaseBenefit()
        {
        }
    }

    /// <summary>
    /// One value per public constructor; Discount is the first member and so the default.
    /// </summary>
    public enum BenefitType
    {
        Discount,
        ChargeBonus,
        AllowBonusPayment,
        FixedPrice
    }
}
