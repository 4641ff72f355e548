/*
 * Carries a numeric range, with From and an optional To, plus an integer Value.
 */
namespace Talneren.Loyalty.IntegrationEvents.Brand
{
    public class AvailableBonusesPercent
    {
        public double From { get; set; }

        public double? To { get; set; }

        public int Value { get; set; }
    }
}
