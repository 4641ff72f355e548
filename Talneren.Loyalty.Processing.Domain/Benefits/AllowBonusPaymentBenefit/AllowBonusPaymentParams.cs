/*
 * Holds the range of percentages that may be paid with bonuses of one bonus type, aimed either at
 * the whole purchase or at one product segment. The constructor used decides TargetType and
 * whether the segment fields are filled.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit
{
    public class AllowBonusPaymentParams
    {
        public int PercentFrom { get; protected set; }
        public int PercentTo { get; protected set; }
        public BonusType BonusType { get; set; }
        public Guid? BonusTypeId { get; protected set; }
        public TargetType TargetType { get; protected set; }
        public ProductSegment ProductSegment { get; set; }
        public Guid? ProductSegmentId { get; set; }

        /// <summary>
        /// Targets the whole purchase; bonusType must not be null, since its Id is read here.
        /// </summary>
        public AllowBonusPaymentParams(BonusType bonusType, int percentFrom, int percentTo)
        {
            BonusType = bonusType;
            BonusTypeId = bonusType.Id;
            PercentFrom = percentFrom;
            PercentTo = percentTo;
            TargetType = TargetType.ForPurchase;
            ProductSegment = null;
        }

        /// <summary>
        /// Targets a segment; productSegment must not be null, since its Id is copied into
        /// ProductSegmentId.
        /// </summary>
        public AllowBonusPaymentParams(BonusType bonusType, int percentFrom, int percentTo, ProductSegment productSegment)
        {
            BonusType = bonusType;
            BonusTypeId = bonusType.Id;
            PercentFrom = percentFrom;
            PercentTo = percentTo;
            TargetType = TargetType.ForSegment;
            ProductSegment = productSegment;
            ProductSegmentId = ProductSegment.Id;
        }

        /// <summary>
        /// Leaves BonusType, BonusTypeId and the segment null, and TargetType at its default,
        /// ForPurchase.
        /// </summary>
        public static AllowBonusPaymentParams Empty()
        {
            return new AllowBonusPaymentParams
            {
                PercentFrom = 0,
                PercentTo = 0
            };
        }

        protected AllowBonusPaymentParams()
        { }
    }
}
