/*
 * Pairs an integer validity count with its unit, months or days.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public class ChargeBonusValidityDto
    {
        public int Validity { get; set; }
        public ValidityType ValidityType { get; set; }
    }
}
