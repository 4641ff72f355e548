/*
 * Describes a condition on a total amount lying between two double bounds, with Type set to
 * IfTotalAmountInRange by the constructor.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.BenefitCondition {
    public class TotalAmountInRangeCondition {
        public ConditionType Type { get; set; }
        /// <summary>
        /// Both bounds have protected setters, so only the constructor or a subclass can set them;
        /// the constructor stores them as given, without ordering them.
        /// </summary>
        public double AmountFrom { get; protected set; }
        public double AmountTo { get; protected set; }

        public TotalAmountInRangeCondition(double amountFrom, double amountTo) {
            Type = ConditionType.IfTotalAmountInRange;
            AmountFrom = amountFrom;
            AmountTo = amountTo;
        }
    }
}
