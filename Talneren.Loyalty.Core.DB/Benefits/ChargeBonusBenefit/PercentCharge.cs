/*
 * Records what a charge applies to. The parameterless constructor and Empty() give a purchase-wide
 * target with no segment. The segment constructor sets ForSegment, keeps the segment and copies
 * its Id, and throws on a null segment.
 */
using System;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit
{
    public class PercentCharge
    {
        public TargetType Type { get; protected set; }
        public ProductSegment ProductSegment { get; set; }
        public Guid? ProductSegmentId { get; protected set; }

        public PercentCharge()
        {
            Type = TargetType.ForPurchase;
        }

        public PercentCharge(ProductSegment productSegment)
        {
            Type = TargetType.ForSegment;
            ProductSegment = productSegment;
            ProductSegmentId = productSegment.Id;
        }

        public static PercentCharge Empty()
        {
            return new PercentCharge();
        }
    }
}
