/*
 * Pairs a numeric range, From up to an optional To, with an integer Value; a null To means no
 * upper bound is given.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public class AvailableBonusesPercent
    {
        public AvailableBonusesPercent(double from, double? to, int value)
        {
            this.From = from;
            this.To = to;
            this.Value = value;
        }

        public double From { get; protected set; }
        public double? To { get; protected set; }
        public int Value { get; protected set; }
    }
}
