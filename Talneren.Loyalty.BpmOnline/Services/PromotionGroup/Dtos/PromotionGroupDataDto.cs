/*
 * Typed form of the group settings: the rule fields are enum values that PromotionGroupStorage
 * produces from the string fields of GroupDataDto.
 */
using Talneren.Loyalty.IntegrationEvents.PromoGroup;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup.Dtos
{
	public class PromotionGroupDataDto
	{
		public BonusRule BonusRule { get; set; }
		public DiscountRule DiscountRule { get; set; }
		public ExcludeRuleType DiscountRuleExcludedType { get; set; }
		public bool UseMaxDiscount { get; set; }
		public int MaxDiscountAmount { get; set; }
	}
}
