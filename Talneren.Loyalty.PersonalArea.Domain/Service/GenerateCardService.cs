/*
 * Builds 13-digit card numbers: the prefix 23, a random number zero-padded to ten digits, and an
 * EAN-13 style check digit.
 */
using System;
using System.Text;

namespace Talneren.Loyalty.PersonalArea.Domain.Service
{
    public static class GenerateCardService
    {
        private static readonly Random Rand = new Random();

        public static string Generate()
        {
            int id;
            // Random is not thread-safe, so the shared instance is locked; the upper bound keeps
            // the value within ten digits.
            lock (Rand)
                id = Rand.Next(100_000, int.MaxValue - 1);
            var builder = new StringBuilder(13);
            builder.Append("23");
            builder.Append(id.ToString("d10"));
            builder.Append(GetCheckSum(builder));

            return builder.ToString();
        }

        public static int GetCheckSum(StringBuilder data)
        {
            int evenSum = 0;
            for (int i = 0; i < 12; i++)
            {
                var digit = data[i] - '0';

                if ((i + 1) % 2 == 0)
                    evenSum += digit * 3;
                else
                    evenSum += digit;
            }

            // Digits at odd positions weigh 1 and even ones 3; for 230000100000 the sum is
            // 2+9+1=12, giving check digit 8.
            return (10 - evenSum % 10) % 10;
        }
    }
}
