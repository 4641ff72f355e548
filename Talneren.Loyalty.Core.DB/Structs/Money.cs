using System;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Structs
{
    public readonly struct Money : IComparable<Money>
    {
        readonly double _value;

        Money(double value)
        {
            // Rounds to two decimals with banker's rounding: 0.125 becomes 0.12 and 0.375 becomes
            // 0.38.
            _value = Math.Round(value, 2, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Create a new Money<br/>
        /// Use money in command as double or decimal
        /// </summary>
        /// <param name="value">Money double value</param>
        /// <returns>Money with rounded value</returns>
        public static Money FromDouble(double value) => new Money(value);

        /// <summary>
        /// Convert money to an invariant culture string
        /// </summary>
        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Compares the already rounded values.
        /// </summary>
        public int CompareTo(Money otherMoney) => _value.CompareTo(otherMoney._value);

        /// <summary>
        /// Returns the stored rounded value. Nothing is rounded again on the way out.
        /// </summary>
        public static explicit operator double(Money money) => money._value;
    }
}
