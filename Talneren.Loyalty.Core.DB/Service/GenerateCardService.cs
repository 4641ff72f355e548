/*
 * Builds 13-digit card numbers from the prefix 23, ten random digits, and the EAN-13 check digit
 * computed by GetCheckSum.
 */
using System;
using System.Text;

namespace Talneren.Loyalty.Core.DB.Service
{
    public static class GenerateCardService
    {
        static readonly Random Rand = new Random();

        /// <summary>
        /// Generate card number according to EAN-13
        /// </summary>
        /// <returns>Card number as string</returns>
        public static string Generate()
        {
            int cardNumber;
            // System.Random is not thread-safe, so all callers share one instance under a lock.
            lock (Rand)
            {
                cardNumber = Rand.Next(100000, int.MaxValue - 1);
            }
            StringBuilder code = new StringBuilder(13);
            code.Append("23");
            // d10 zero-pads to ten digits, e.g. 100000 becomes 0000100000.
            code.Append(cardNumber.ToString("d10"));
            code.Append(GetCheckSum(code));
            return code.ToString();
        }

        public static int GetCheckSum(StringBuilder data)
        {
            int sum = 0;

            for (var i = 0; i < 12; ++i)
            {
                int current = data[i] - '0';
                if ((i + 1) % 2 == 0)
                {
                    sum += current * 3;
                }
                else
                {
                    sum += current;
                }
            }

            // Digits at odd positions weigh 1 and at even positions 3; a sum of 47 gives (10 - 7)
            // % 10 = 3, and a sum ending in 0 gives 0.
            return (10 - (sum % 10)) % 10;
        }
    }
}
