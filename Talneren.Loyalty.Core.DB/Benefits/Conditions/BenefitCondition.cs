/*
 * A threshold on amount or quantity, from AmountFrom up to an optional AmountTo, for the whole
 * purchase or one product segment. The constructor overload chosen sets TargetType.
 */
using System;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Benefits.Conditions
{
    public class BenefitCondition
    {
        public Guid Id { get; protected set; }
        public ConditionType Type { get; protected set; }
        public TargetType TargetType { get; protected set; }
        public ProductSegment Segment { get; set; }
        public Guid? SegmentId { get; protected set; }
        public double AmountFrom { get; protected set; }
        public double? AmountTo { get; protected set; }

        /// <summary>
        /// Purchase-wide form: Segment and SegmentId stay null, and Id is not assigned.
        /// </summary>
        public BenefitCondition(ConditionType type, double amountFrom, double? amountTo = null)
        {
            Type = type;
            TargetType = TargetType.ForPurchase;
            AmountFrom = amountFrom;
            AmountTo = amountTo;
        }

        /// <summary>
        /// Segment form: segment must be non-null, because its Id is read.
        /// </summary>
        public BenefitCondition(ConditionType type, ProductSegment segment, double amountFrom, double? amountTo = null)
        {
            Type = type;
            TargetType = TargetType.ForSegment;
            Segment = segment;
            SegmentId = Segment.Id;
            AmountFrom = amountFrom;
            AmountTo = amountTo;
        }

        protected BenefitCondition()
        {
        }
    }

    public enum ConditionType
    {
        Amount,
        Quantity
    }
}
