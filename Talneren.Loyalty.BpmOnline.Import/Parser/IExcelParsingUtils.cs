/*
 * Contracts for the generic row parser and for cell converters, which return null when text cannot
 * be parsed.
 */
using System.Collections.Generic;
using System;

namespace Talneren.Loyalty.BpmOnline.Import.Parser
{
    public interface IImportDataParser<T> where T : new()
    {
        List<T> Parse(List<List<ImportDataDto>> importData, Dictionary<string, Action<T, string, IExcelParsingUtils>> excelConfiguration);
    }

    public interface IExcelParsingUtils
    {
        double? GetDouble(string input);
        DateTime? GetDateTime(string input);
    }
}
