/*
 * Holds group settings in raw form, with the three rule fields as numeric strings that are later
 * parsed into enums.
 */
namespace Talneren.Loyalty.BpmOnline.Services.PromotionGroup.Dtos
{
	public class GroupDataDto
	{
		public string BonusRule { get; set; }
		public string DiscountRule { get; set; }
		public string DiscountRuleExcludeType { get; set; }
		public bool UseMaxDiscount { get; set; }
		public int MaxDiscountAmount { get; set; }
	}
}
