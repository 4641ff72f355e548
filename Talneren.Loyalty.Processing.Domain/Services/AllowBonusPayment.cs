/*
 * Holds the allowed minimum and maximum bonus amounts per code, stored as Money and looked up by
 * code.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class AllowBonusPayment
    {
        /// <summary>
        /// Keys use the default ordinal comparer, so codes are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, AllowBonusAmount> _allowBonusAmounts;

        public int Count { get { return _allowBonusAmounts.Count; } }

        public AllowBonusPayment()
        {
            _allowBonusAmounts = new Dictionary<string, AllowBonusAmount>();
        }

        /// <summary>
        /// A duplicate code throws ArgumentException and a null code throws ArgumentNullException.
        /// Min is not checked against max.
        /// </summary>
        public void Add(string code, double min, double max)
        {
            _allowBonusAmounts.Add(code, new AllowBonusAmount(min, max));
        }

        public bool TryGetValue(string code, out AllowBonusPayment.AllowBonusAmount allowBonusAmount)
        {
            // An unknown code returns false with allowBonusAmount set to null.
            return _allowBonusAmounts.TryGetValue(code, out allowBonusAmount);
        }

        public class AllowBonusAmount
        {
            public Money Max { get; }
            public Money Min { get; }

            public AllowBonusAmount(double min, double max)
            {
                Min = Money.FromDouble(min);
                Max = Money.FromDouble(max);
            }
        }
    }
}
