/*
 * Holds an amount, target type, unit kind and product segment id for a bonus rule as plain
 * settable properties, with no validation.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit
{
    public class ForEveryDto
    {
        public int Amount { get; set; }

        public TargetType Type { get; set; }

        /// <summary>
        /// Left unset, this is Money, because Money is the enum's zero value.
        /// </summary>
        public ForEveryType ForEveryType { get; set; }

        /// <summary>
        /// Only For TargetType=SpecificSegment
        /// </summary>
        public System.Guid ProductSegmentId { get; set; }
    }

    public enum ForEveryType
    {
        Money,
        Piece
    }
}
