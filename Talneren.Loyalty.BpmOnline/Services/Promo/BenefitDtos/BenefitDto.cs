/*
 * One benefit of a promotion, with a block for each benefit kind and the conditions that apply to
 * it.
 */
using Newtonsoft.Json;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class BenefitDto
    {
        public string Type { get; set; }
        /// <summary>
        /// Newtonsoft.Json maps this property to the lower-case key chargebonus, so any other
        /// spelling in the JSON leaves it null.
        /// </summary>
        [JsonProperty("chargebonus")]
        public ChargeBonus ChargeBonus { get; set; }
        public AllowBonusPayment AllowBonusPayment { get; set; }
        public Discount Discount { get; set; }
        public FixedPrice FixedPrice { get; set; }
        public Condition[] Conditions { get; set; }
    }
}
