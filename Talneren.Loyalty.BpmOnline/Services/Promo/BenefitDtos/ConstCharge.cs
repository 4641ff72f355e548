/*
 * Holds only the type string of a constant charge.
 */
namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class ConstCharge
    {
        public string Type { get; set; }
    }
}
