namespace Talneren.Loyalty.PersonalArea.Domain.Service
{
    public static class EmailConverter
    {
        /// <summary>
        /// Null passes through as null; ToLower uses the current culture.
        /// </summary>
        public static string ConvertEmail(this string input)
        {
            return input?.ToLower();
        }
    }
}
