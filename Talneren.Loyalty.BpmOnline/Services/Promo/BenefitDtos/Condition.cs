/*
 * A benefit condition, with a target segment and an amount range.
 */
namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class Condition
    {
        public string ConditionType { get; set; }
        public string TargetType { get; set; }
        public Segment Segment { get; set; }
        public double AmountFrom { get; set; }
        /// <summary>
        /// AmountTo is nullable while AmountFrom is not, so only the upper bound can be missing.
        /// </summary>
        public double? AmountTo { get; set; }
    }
}
