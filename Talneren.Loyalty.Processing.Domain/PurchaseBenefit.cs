using Talneren.Loyalty.Processing.Domain.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.BenefitCondition;
using Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Processing.Domain
{
    /// <summary>
    /// Тип выгоды
    /// </summary>
    public enum BenefitType
    {
        /// <summary>
        /// Скидка
        /// </summary>
        Discount,
        /// <summary>
        /// Начисление бонусов
        /// </summary>
        ChargeBonus,
        /// <summary>
        /// Позволить списание бонусов
        /// </summary>
        AllowBonusPayment
    }

    /// <summary>
    /// Выгода программы лояльности
    /// </summary>
    public class PurchaseBenefit: IHasId
    {
        /// <summary>
        /// Each constructor sets a fresh Id and fills the two unused benefit slots with Empty
        /// values, so those slots are never null. Type tells which slot applies.
        /// </summary>
        public PurchaseBenefit(Discount discount, IList<IBenefitCondition> conditions)
        {
            this.Id = Guid.NewGuid();
            this.Type = BenefitType.Discount;
            this.Discount = discount;

            this.ChargeBonus = ChargeBonusParameters.Empty();
            this.AllowBonusPayment = Domain.AllowBonusPaymentBenefit.AllowBonusPayment.Empty();
            // The caller's list is kept as is, so later changes to it show up here.
            this.Conditions = conditions;
        }

        public PurchaseBenefit(ChargeBonusParameters chargeBonus, IList<IBenefitCondition> conditions)
        {
            this.Id = Guid.NewGuid();
            this.Type = BenefitType.ChargeBonus;
            this.ChargeBonus = chargeBonus;

            this.Discount = Domain.Discount.Empty();
            this.AllowBonusPayment = Domain.AllowBonusPaymentBenefit.AllowBonusPayment.Empty();
            this.Conditions = conditions;
        }

        public PurchaseBenefit(AllowBonusPayment allowBonusPayment, IList<IBenefitCondition> conditions)
        {
            this.Id = Guid.NewGuid();
            this.Type = BenefitType.AllowBonusPayment;
            this.AllowBonusPayment = allowBonusPayment;

            this.Discount = Domain.Discount.Empty();
            this.ChargeBonus = ChargeBonusParameters.Empty();

            this.Conditions = conditions;
        }

        public Guid Id { get; protected set; }

        /// <summary>
        /// Тип бонуса
        /// </summary>
        public BenefitType Type { get; protected set; }

        /// <summary>
        /// Скидка
        /// </summary>
        public Discount Discount { get; protected set; }

        /// <summary>
        /// Начисление бонусов согласно условиям
        /// </summary>
        public ChargeBonusParameters ChargeBonus { get; protected set; }

        /// <summary>
        /// Разрешить списание бонусов согласно настройккам
        /// </summary>
        public AllowBonusPayment AllowBonusPayment { get; protected set; }

        /// <summary>
        /// Условия получения выгоды
        /// </summary>
        /// <remarks>Если условия не набор пустой - условия не выполняются</remarks>
        public IList<IBenefitCondition> Conditions { get; protected set; }

        /// <summary>
        /// Является ли выгода для покупки или покупки продукта
        /// </summary>
        public bool IsForPurchase()
        {
            // A benefit counts as per-purchase unless some condition is OnProductSegment. An empty
            // Conditions list yields true, and a null one throws.
            return this.Conditions.All(c => c.Type != ConditionType.OnProductSegment);
        }

        /// <summary>
        /// Lets derived types create an instance without choosing a benefit type. The properties
        /// then stay unset.
        /// </summary>
        protected PurchaseBenefit()
        {
            
        }
    }
}
