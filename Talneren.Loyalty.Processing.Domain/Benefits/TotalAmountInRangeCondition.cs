/*
 * Checks whether a purchase amount lies in an inclusive range. A null upper bound means no
 * ceiling, and a disabled condition passes every purchase.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits
{
    public class TotalAmountInRangeCondition
    {
        public double AmountFrom { get; protected set; }
        public double? AmountTo { get; protected set; }
        public bool Enabled { get; protected set; }
        public TotalAmountInRangeCondition(
            double amountFrom,
            double? amountTo,
            bool enabled)
        {
            AmountFrom = amountFrom;
            AmountTo = amountTo;
            Enabled = enabled;
        }

        protected TotalAmountInRangeCondition() { }

        /// <summary>
        /// With AmountFrom 100 and AmountTo 500, amounts 100 and 500 pass but 99.99 fails.
        /// </summary>
        public bool Check(Purchase purchase)
        {
            // When disabled, the bounds are never consulted.
            if (Enabled == false)
                return true;
            else if (AmountFrom <= purchase.Amount
                && (AmountTo == null || AmountTo >= purchase.Amount))
                return true;

            return false;
        }

        /// <summary>
        /// The zero bounds have no effect because Enabled is false, so Check returns true.
        /// </summary>
        public static TotalAmountInRangeCondition Empty()
        {
            return new TotalAmountInRangeCondition()
            {
                AmountFrom = 0,
                AmountTo = 0,
                Enabled = false
            };
        }
    }
}
