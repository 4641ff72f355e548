/*
 * Normalises name text: keeps letters, spaces, hyphens and apostrophes, drops everything else,
 * collapses space runs to one and trims both ends. Null or empty input comes back unchanged, and
 * input with nothing left returns null.
 */
using System;
using System.Text;

namespace Talneren.Loyalty.PersonalArea.Domain.Service
{
    public static class CleanDataService
    {
        public static string Clean(this string input)
        {
            if (String.IsNullOrEmpty(input)) return input;
            var builder = new StringBuilder();
            var isSpace = false;
            var isFirstChar = true;
            for (var i = 0; i < input.Length; i++)
            {
                var currentChar = input[i];
                if (!Valid(currentChar))
                {
                    continue;
                }

                // Space checks look at the raw input, not the cleaned output, so a space after a
                // dropped character still counts; isFirstChar keeps a pending space from being
                // written before the first kept character. Example: "  Anna  Maria " becomes "Anna
                // Maria", and "1 Anna" becomes "Anna".
                if (currentChar == ' ')
                {
                    if (i == input.Length - 1 ||
                        i == 0 ||
                        input[i - 1] == ' ')
                        continue;
                    isSpace = true;
                }
                else
                {
                    if (isSpace && !isFirstChar) builder.Append(' ');
                    builder.Append(currentChar);
                    isFirstChar = false;
                    isSpace = false;
                }
            }

            return builder.Length == 0 ? null : builder.ToString();
        }

        private static bool Valid(char currentChar)
        {
            return Char.IsLetter(currentChar) ||
                   currentChar == ' ' ||
                   currentChar == '-' ||
                   currentChar == '-' ||
                   currentChar == '\'';
        }
    }
}
