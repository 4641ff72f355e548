/*
 * Describes a per-unit threshold, counted in money or pieces. Which constructor runs sets the
 * target kind: purchase-wide when no segment is given, segment-scoped when one is.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public enum ForEveryType
    {
        Money,
        Piece
    }
    public class ForEvery : IValueObject
    {
        public int Amount { get; protected set; }
        public TargetType Type { get; protected set; }
        public ForEveryType ForEveryType { get; protected set; }
        public ProductSegment ProductSegment { get; set; }
        public Guid? ProductSegmentId { get; set; }
        public ForEvery(
            int amount,
            ForEveryType forEveryType)
        {
            Amount = amount;
            ForEveryType = forEveryType;
            Type = TargetType.ForPurchase;
        }

        public ForEvery(
            int amount,
            ForEveryType forEveryType,
            ProductSegment productSegment)
        {
            Amount = amount;
            ProductSegment = productSegment;
            ForEveryType = forEveryType;
            // Copies the segment's Id so the reference and its key agree from the start; a null
            // segment throws here.
            ProductSegmentId = ProductSegment.Id;
            Type = TargetType.ForSegment;
        }

        protected ForEvery() { }

        /// <summary>
        /// A zero money threshold aimed at the whole purchase.
        /// </summary>
        public static ForEvery Empty()
        {
            return new ForEvery(0, ForEveryType.Money);
        }
    }
}
