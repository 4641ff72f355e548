/*
 * Rounds doubles to two decimal places, using decimal arithmetic to avoid binary scaling errors.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Extensions
{
    public static class DoubleExtension
    {
        public static double RoundDown(this double d)
        {
            // 2.349 becomes 2.34 here and 2.35 in RoundUp. NaN or infinity makes the decimal cast
            // throw OverflowException.
            return (double)(Math.Floor((decimal)d * 100) / 100);
        }

        public static double RoundUp(this double d)
        {
            return (double)(Math.Ceiling((decimal)d * 100) / 100);
        }
    }
}
