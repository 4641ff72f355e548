using System.Text;

namespace Talneren.Loyalty.PersonalArea.Domain.Service
{
    public class PhoneConverter
    {
        public static string ConvertToUniversalFormat(string text)
        {
            StringBuilder result = new StringBuilder();

            var resultText = text;

            foreach (var digit in resultText)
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
