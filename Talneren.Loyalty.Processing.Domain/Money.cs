/*
 * Wraps an amount rounded to two decimals with banker's rounding. It compares amounts by that
 * rounded value, prints it in invariant culture and converts back to double implicitly.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Talneren.Loyalty.Processing.Domain
{
    public readonly struct Money : IComparable<Money>
    {
        private readonly double _value;

        private Money(double value)
        {
            // A midpoint goes to the even cent, so 0.125 is stored as 0.12 and not 0.13.
            _value = Math.Round(value, 2, MidpointRounding.ToEven);
        }

        public static Money FromDouble(double value)
        {
            return new Money(value);
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }

        public int CompareTo(Money otherMoney)
        {
            return _value.CompareTo(otherMoney._value);
        }

        public static implicit operator double(Money money)
        {
            return money._value;
        }

    }
}
