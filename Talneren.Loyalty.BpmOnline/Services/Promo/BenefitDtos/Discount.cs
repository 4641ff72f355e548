/*
 * Discount settings: the amount and its kind, the product quantity, the target and segment, plus
 * flags for gift distribution and the set type.
 */
namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class Discount
    {
        public double Amount { get; set; }
        public string AmountType { get; set; }
        public int ProductQuantity { get; set; }
        public string TargetType { get; set; }
        public Segment Segment { get; set; }
        public bool DistributeGiftAmount { get; set; }
        public string SetUsingType { get; set; }
    }
}
