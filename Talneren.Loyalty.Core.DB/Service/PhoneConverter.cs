using System.Text;

namespace Talneren.Loyalty.Core.DB.Service
{
    public class PhoneConverter
    {
        /// <summary>
        /// Convert phone to universal format as follows:
        /// 8(000)123-45-67 -> 70001234567
        /// +7 000 123 45 67 -> 70001234567
        /// 80001234567 -> 70001234567
        /// 70001234567 -> 70001234567
        ///
        /// 8-000-765-43-21 -> 70007654321
        /// 8 000 765 43 21 -> 70007654321
        ///
        /// </summary>
        /// <param name="text">String phone.<br/>
        /// Don't supported local formats without a city code (123-45-67), as it is unclear what the area code is.</param>
        /// <returns>Universal phone in a string format</returns>
        public static string ConvertToUniversalFormat(string text)
        {
            StringBuilder builder = new StringBuilder();

            // Keeps only digits, dropping brackets, dashes, spaces and a leading plus.
            // char.IsDigit also accepts non-ASCII decimal digits. A null text throws here.
            foreach (char current in text)
            {
                if (char.IsDigit(current))
                {
                    builder.Append(current);
                }
            }

            // on the this stage we do have only digits in the string 

            if (builder.Length == 11
                && builder[0] == '8')
            {
                // Only an 11-digit number starting with 8 is changed. Other lengths are returned
                // as collected. "8(000)123-45-67" gives "70001234567".
                builder[0] = '7';
            }

            return builder.ToString();
        }
    }
}
