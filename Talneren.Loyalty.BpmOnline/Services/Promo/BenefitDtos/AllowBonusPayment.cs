/*
 * Settings that allow paying with bonuses of a given type, within a From–To range and limited to a
 * segment.
 */
namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class AllowBonusPayment
    {
        public string Type { get; set; }
        public int From { get; set; }
        public int To { get; set; }
        public Segment Segment { get; set; }
        public BonusType BonusType { get; set; }
    }
}
