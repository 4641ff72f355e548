/*
 * Condition on a benefit, checked against a target and segment within an amount range.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.Conditions
{
    public class BenefitConditionDto
    {
        public ConditionType Type { get; set; }
        public TargetType TargetType { get; set; }
        public Guid SegmentId { get; set; }
        public double AmountFrom { get; set; }
        /// <summary>
        /// Nullable upper bound, so a null AmountTo leaves the range open above AmountFrom.
        /// </summary>
        public double? AmountTo { get; set; }
    }
}
