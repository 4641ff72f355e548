/*
 * Reduces a phone number to its digits and rewrites a leading 8 to 7 when there are exactly 11
 * digits. For example, "8 (912) 345-67-89" becomes 79123456789, while a 10-digit number loses only
 * its non-digit characters.
 */
using System.Text;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public class PhoneConverter
    {
        public static string ConvertToUniversalFormat(string text)
        {
            var builder = new StringBuilder();
            foreach (var c  in text)
            {
                if (char.IsDigit(c))
                {
                    builder.Append(c);
                }
            }

            if (builder.Length == 11 && builder[0] == '8')
            {
                builder[0] = '7';
            }

            return builder.ToString();
        }
    }
}
