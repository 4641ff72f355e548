/*
 * Converts cell text to a nullable number or date and returns null when the text cannot be parsed.
 */
namespace Talneren.Loyalty.BpmOnline.Import.Parser
{
    using System;
    using System.Globalization;

    public class ExcelParsingUtils : IExcelParsingUtils
    {
        /// <summary>
        /// NumberStyles.Any with the current culture accepts group separators, a currency symbol
        /// and exponents, so "1,5" is read as 1.5 or 15 depending on culture. Null input returns
        /// null.
        /// </summary>
        public double? GetDouble(string input)
        {
            var success = double.TryParse(
                input,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out var result
            );
            return success ? (double?)result : null;
        }

        /// <summary>
        /// Tries a normal date string in the current culture first. Failing that, it reads the text
        /// as a number and converts it as an OLE Automation date serial, so "1" becomes 31 Dec
        /// 1899. A number outside the range FromOADate accepts throws ArgumentException.
        /// </summary>
        public DateTime? GetDateTime(string input)
        {
            var canConvertNormally = DateTime.TryParse(input, out var dateTime);
            if (canConvertNormally)
            {
                return dateTime;
            }

            var canConvertOADate = double.TryParse(
                input,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out var oaDate
            );
            return canConvertOADate ? (DateTime?)DateTime.FromOADate(oaDate) : null;
        }
    }
}
