/*
 * Normalises free text such as name parts. It drops every character that is not a letter, space,
 * hyphen or apostrophe, collapses each run of spaces into one, and leaves no space at either end.
 */
using System.Text;

namespace Talneren.Loyalty.Core.DB.Service
{
    public static class CleanDataService
    {
        public static string Clean(this string input)
        {
            // Null and empty input come back unchanged, so null stays null and "" stays "".
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            StringBuilder returnString = new StringBuilder(50);
            bool skippedSpace = false, isFirstGoodChar = true;

            for (int i = 0; i < input.Length; i++)
            {
                char currentChar = input[i];

                // skip bad symbols
                if (!Valid(currentChar))
                {
                    continue;
                }

                // skip double spaces
                if (currentChar == ' ')
                {
                    // Only the first space of a run sets the flag; a space at index 0 or at the
                    // last index never does.
                    if (i != (input.Length - 1) && i != 0 && input[i - 1] != ' ')
                    {
                        skippedSpace = true;
                    }

                    continue;
                }

                // add skipped space if the character is not the first one
                if (skippedSpace && !isFirstGoodChar)
                {
                    returnString.Append(' ');
                }

                returnString.Append(currentChar);

                isFirstGoodChar = false;
                skippedSpace = false;
            }

            // Input with no valid characters, e.g. "123", yields null rather than an empty string.
            return returnString.Length > 0
                ? returnString.ToString()
                : null;
        }

        // Letters,  and ' - letter  starts and ends word
        static bool Valid(char currentChar) =>
            char.IsLetter(currentChar)
            || currentChar == ' '
            || currentChar == '-'
            || currentChar == '-'
            || currentChar == '\'';
    }
}
