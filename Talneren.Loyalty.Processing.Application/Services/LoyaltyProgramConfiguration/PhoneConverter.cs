using System.Text;

namespace Talneren.Loyalty.Processing.Application.Services.LoyaltyProgramConfiguration
{
    /// <summary>
    /// Класс для преобразовании номера телефона в универсальный формат
    /// </summary>
    public class PhoneConverter
    {
        /// <summary>
        /// Преобразовать в универсальный формат для номера телефона
        /// </summary>
        public static string ConvertToUniversalFormat(string text)
        {
            // Keeps digits only; text must not be null.
            var phoneSb = new StringBuilder();

            foreach (var symbol in text)
            {
                if (char.IsDigit(symbol))
                {
                    phoneSb.Append(symbol);
                }
            }

            // An 11-digit number starting with 8 becomes 7, so both prefixes match one stored
            // number.
            if (phoneSb.Length == 11 && phoneSb[0] == '8')
            {
                phoneSb[0] = '7';
            }

            return phoneSb.ToString();
        }
    }
}
