/*
 * Value object saying whether a percentage bonus charge targets the whole purchase or one product
 * segment. It keeps the segment together with its id.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public class PercentCharge : IValueObject
    {
        public TargetType Type { get; protected set; }
        public ProductSegment ProductSegment { get; set; }
        public Guid? ProductSegmentId { get; protected set; }

        public PercentCharge()
        {
            Type = TargetType.ForPurchase;
        }

        /// <summary>
        /// The segment's Id is copied here. A null segment throws, and later assigning
        /// ProductSegment through its public setter does not update ProductSegmentId.
        /// </summary>
        public PercentCharge(ProductSegment productSegment)
        {
            ProductSegment = productSegment;
            ProductSegmentId = productSegment.Id;
            Type = TargetType.ForSegment;
        }

        public static PercentCharge Empty()
        {
            return new PercentCharge();
        }
    }
}
