/*
 * Arbitration rules for a promotion: a priority, a flag to exclude all other promos, and a list of
 * specific excluded promo ids.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public class Arbitration : IValueObject
    {
        public int Priority { get; protected set; }

        public bool ExcludeAll { get; protected set; }

        public int[] ExcludedPromos { get; protected set; }

        public Arbitration(int priority, bool excludeAll, int[] excludedPromos)
        {
            Priority = priority;
            ExcludeAll = excludeAll;
            // The caller's array reference is kept, not copied. The protected constructor leaves
            // Priority 0, ExcludeAll false and ExcludedPromos null.
            ExcludedPromos = excludedPromos;
        }

        protected Arbitration()
        {
        }
    }
}
