/*
 * Lower-cases an email with the current culture's rules; null input returns null.
 */
namespace Talneren.Loyalty.Core.DB.Service
{
    public static class EmailConverter
    {
        public static string ConvertEmail(this string input) => input?.ToLower();
    }
}
