/*
 * ImportDataDto holds one cell as a column index and its text. ImportDataParser builds one T per
 * row by running, for each cell, the setter that the config maps to that cell's index.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Import.Parser
{
    public class ImportDataDto
    {
        public ImportDataDto(string index, string value)
        {
            Value = value;
            Index = index;
        }

        public string Value { get; set; }

        public string Index { get; set; }
    }

    public class ImportDataParser<T> : IImportDataParser<T>
        where T : new()
    {
        private readonly IExcelParsingUtils _parsingUtils;

        public ImportDataParser(IExcelParsingUtils parserUtils)
        {
            _parsingUtils = parserUtils;
        }

        /// <summary>
        /// Adds one entity per row, including rows with no matching cells, which then keep their
        /// defaults. Cells whose index has no setter are skipped. If an index repeats within a row,
        /// the later cell wins.
        /// </summary>
        public List<T> Parse(List<List<ImportDataDto>> importData,
            Dictionary<string, Action<T, string, IExcelParsingUtils>> config)
        {
            var res = new List<T>();
            foreach (var data in importData)
            {
                var entity = new T();
                foreach (var item in data)
                {
                    var index = item.Index;
                    var value = item.Value;
                    if (config.ContainsKey(index))
                    {
                        config[index].Invoke(entity, value, _parsingUtils);
                    }
                }

                res.Add(entity);
            }

            return res;
        }
    }
}
