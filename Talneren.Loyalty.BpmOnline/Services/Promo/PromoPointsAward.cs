/*
 * Describes a promo benefit as a tree of property-only classes with no behaviour of their own.
 * BenefitDto is the root: a Type string next to optional sections for an amount condition, bonus
 * charging, bonus payment limits and discounts. Deeper classes describe charge modes, activation
 * and expiration timing, and periods. Segment and BonusType each wrap a single Guid.
 */
using System;
using Terrasoft.Core;
using Terrasoft.Core.Entities;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    /// <summary>
    /// Nothing here ties the Type string to which sections are filled, so readers must check each
    /// section for null.
    /// </summary>
    class BenefitDto
    {
        public string Type { get; set; }
        public AmountCondition AmountCondition { get; set; }
        public ChargeBonus ChargeBonus { get; set; }
        public AllowBonusPayment AllowBonusPayment { get; set; }
        public Discount Discount { get; set; }
    }

    class Discount
    {
        public string Type { get; set; }
        public OnPurchase OnPurchase { get; set; }
        public OnSegment OnSegment { get; set; }
        public OnMforN OnMforN { get; set; }
    }

    class OnMforN
    {
        public int Amount { get; set; }
        public Segment Segment { get; set; }
        /// <summary>
        /// M and N are plain ints with no range checks, and both are 0 when not set.
        /// </summary>
        public int M { get; set; }
        public int N { get; set; }
    }

    class OnSegment
    {
        public int Amount { get; set; }
        public Segment Segment { get; set; }
    }

    class OnPurchase
    {
        public int Amount { get; set; }
    }

    class AllowBonusPayment
    {
        public string Type { get; set; }
        public int From { get; set; }
        public int To { get; set; }
        public Segment Segment { get; set; }
        public BonusType BonusType { get; set; }
    }

    class BonusType
    {
        public Guid Value { get; set; }
    }

    class AmountCondition
    {
        public bool Enabled { get; set; }
        public int From { get; set; }
        /// <summary>
        /// Unlike From, To is nullable, so a missing upper bound can be told apart from a bound of
        /// 0.
        /// </summary>
        public int? To { get; set; }
    }
    class ChargeBonus
    {
        public string AmountType { get; set; }
        public int Amount { get; set; }
        public BonusType BonusType { get; set; }
        public Activation Activation { get; set; }
        public Expiration Expiration { get; set; }
        public ConstCharge ConstCharge { get; set; }
        public PercentCharge PercentCharge { get; set; }
    }

    class ConstCharge
    {
        public string Type { get; set; }
        public ForEvery ForEvery { get; set; }
    }

    class PercentCharge
    {
        public string Type { get; set; }
        public Segment Segment { get; set; }
    }

    class ForEvery
    {
        public string Type { get; set; }
        public string ForEveryType { get; set; }
        public int Amount { get; set; }
        public Segment Segment { get; set; }
    }

    class Segment
    {
        /// <summary>
        /// The Guid sits inside an object, so a missing segment shows as a null reference rather
        /// than as a Guid value.
        /// </summary>
        public Guid Value { get; set; }
    }

    class Activation
    {
        public string Type { get; set; }
        /// <summary>
        /// Date is a non-nullable DateTime, so when it is not set it holds DateTime's default value
        /// rather than null.
        /// </summary>
        public DateTime Date { get; set; }
        public PeriodDto Period { get; set; }
        public string DateType { get; set; }
    }

    class Expiration
    {
        public string Type { get; set; }
        public DateTime Date { get; set; }
        public PeriodDto Period { get; set; }
    }

    class PeriodDto
    {
        public string Type { get; set; }
        public int Period { get; set; }
    }
}
