/*
 * Holds a lower bound, a nullable upper bound and an enabled flag as plain settable properties.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public class TotalAmountInRangeCondition
    {
        public double AmountFrom { get; set; }
        public double? AmountTo { get; set; }

        public bool Enabled { get; set; }
    }
}
