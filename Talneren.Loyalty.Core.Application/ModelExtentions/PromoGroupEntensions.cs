/*
 * Overwrites every editable setting of a promo group in one call: name, parent group, priority,
 * bonus and discount rules, the excluded rule type and the maximum-discount cap.
 */
using System;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class PromoGroupExtentions
    {
        public static void Update(this PromoGroup promoGroup, string name, Guid? parentGroupId, int priority, BonusRule bonusRule, DiscountRule discountRule, ExcludeRuleType discountRuleExcludedType, bool useMaxDiscount, int maxDiscountAmount)
        {
            promoGroup.Name = name;
            // A null parentGroupId is stored as is and clears any previous parent.
            promoGroup.ParentGroupId = parentGroupId;
            promoGroup.Priority = priority;
            promoGroup.BonusRule = bonusRule;
            promoGroup.DiscountRule = discountRule;
            promoGroup.DiscountRuleExcludedType = discountRuleExcludedType;
            promoGroup.UseMaxDiscount = useMaxDiscount;
            promoGroup.MaxDiscountAmount = maxDiscountAmount;
        }
    }
}
