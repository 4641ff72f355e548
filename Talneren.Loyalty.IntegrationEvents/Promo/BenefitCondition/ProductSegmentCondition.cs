/*
 * Describes a condition tied to one product segment by Guid, with Type set to OnProductSegment by
 * the constructor.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.BenefitCondition {
    public class ProductSegmentCondition {
        /// <summary>
        /// The public setter lets later code replace the kind the constructor set.
        /// </summary>
        public ConditionType Type { get; set; }

        public Guid ProductSegmentId { get; set; }

        public ProductSegmentCondition(Guid productSegmentId) {
            Type = ConditionType.OnProductSegment;
            ProductSegmentId = productSegmentId;
        }
    }
}
