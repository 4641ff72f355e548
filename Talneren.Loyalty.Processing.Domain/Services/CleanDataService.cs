/*
 * Extension that reduces a string to letters, hyphens, apostrophes and single spaces between
 * words, dropping spaces at both ends.
 */
using System.Text;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public static class CleanDataService
    {
        public static string Clean(this string input)
        {
            // Null or empty input comes back unchanged.
            if(string.IsNullOrEmpty(input))
                return input;

            var result = new StringBuilder();
            var needInsertSpace = false;
            var firstletter = true;
            for (int i = 0; i < input.Length; i++)
            {
                var currentChar = input[i];
                if (!Valid(currentChar))
                {
                    continue;
                }

                if (currentChar == ' ')
                {
                    // A space marks a separator unless it is the first or last character or
                    // follows another space; the mark becomes one space only before the next kept
                    // character, and never before the first.
                    if (i != (input.Length - 1) && i != 0 && input[i - 1] != ' ')
                    {
                        needInsertSpace = true;
                    }
                    continue;
                }

                if (needInsertSpace && !firstletter)
                {
                    result.Append(' ');
                }

                result.Append(currentChar);
                firstletter = false;
                needInsertSpace = false;
            }

            // Example: "  ab1  c-d " gives "ab c-d"; input with nothing kept gives null rather
            // than an empty string.
            return result.Length == 0 ? null : result.ToString();
        }

        private static bool Valid(char currentChar)
        {
            return char.IsLetter(currentChar) || currentChar == ' ' || currentChar == '-' || currentChar == '-' || currentChar == '\'';
        }
    }
}
