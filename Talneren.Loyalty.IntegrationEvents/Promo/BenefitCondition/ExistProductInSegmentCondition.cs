/*
 * Describes a condition that refers to a product segment by Guid and carries a count; the
 * constructor always sets Type to IfExistProductInSegment.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.BenefitCondition {
    public class ExistProductInSegmentCondition {
        /// <summary>
        /// Type keeps a public setter, so code running after the constructor can overwrite the kind
        /// it set.
        /// </summary>
        public ConditionType Type { get; set; }
        /// <summary>
        /// Count is a double, so it can hold a fractional value.
        /// </summary>
        public double Count { get; set; }
        public Guid ProductSegmentId { get; set; }

        public ExistProductInSegmentCondition(Guid productSegmentId, double count) {
            Type = ConditionType.IfExistProductInSegment;
            ProductSegmentId = productSegmentId;
            Count = count;
        }
    }
}
