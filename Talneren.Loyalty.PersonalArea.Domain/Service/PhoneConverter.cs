/*
 * Strips every non-digit from a phone string and rewrites an 11-digit number starting with 8 to
 * start with 7, so "8 (912) 345-67-89" becomes "79123456789"; text must not be null.
 */
using System.Text;

namespace Talneren.Loyalty.PersonalArea.Domain.Service
{
    public class PhoneConverter
    {
        public static string ConvertToUniversalFormat(string text)
        {
            StringBuilder result = new StringBuilder();

            foreach (var digit in text)
            {
                if (char.IsDigit(digit))
                {
                    result.Append(digit);
                }
            }

            if (result.Length == 11 && result[0] == '8')
            {
                result[0] = '7';
            }

            return result.ToString();
        }
    }
}
