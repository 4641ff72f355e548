/*
 * Strips a phone string down to its digits and replaces a leading 8 with 7 when exactly 11 digits
 * remain.
 */
using System.Text;

namespace Talneren.Loyalty.PersonalArea.Application.Services
{
    public class PhoneConverter
    {
        public static string ConvertToUniversalFormat(string text)
        {
            var result = new StringBuilder();
            foreach (var chr in text)
            {
                if (char.IsDigit(chr))
                {
                    result.Append(chr);
                }
            }
            // Example: "8 (912) 345-67-89" becomes 79123456789.
            if (result.Length == 11 && result[0] == '8')
            {
                result[0] = '7';
            }
            return result.ToString();
        }
    }
}
