using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Import.Bonus
{
    using System;
    using System.Collections.Generic;
    using Talneren.Loyalty.BpmOnline.Import.Parser;

    /// <summary>
    /// One spreadsheet row. The nullable number and date fields stay null when their cell is
    /// missing or cannot be parsed.
    /// </summary>
    public class BonusData
    {
        public string MobilePhone { get; set; }

        public string Email { get; set; }

        public string BrandCode { get; set; }

        public string TypeCode { get; set; }

        public double? Amount { get; set; }

        public string OperationName { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? FinishDate { get; set; }

        public DateTime? ExpenseDate { get; set; }
    }

    public class ImportDataToBonusDataConverter
    {
        private readonly Dictionary<string, Action<BonusData, string, IExcelParsingUtils>> _excelConfig =
            new Dictionary<string, Action<BonusData, string, IExcelParsingUtils>>
            {
                {
                    "A", (bonus, value, _) => { bonus.MobilePhone = value; }
                },
                {
                    "B", (bonus, value, _) => { bonus.Email = value; }
                },
                {
                    "C", (bonus, value, _) => { bonus.BrandCode = value; }
                },
                {
                    "D", (bonus, value, _) => { bonus.TypeCode = value; }
                },
                {
                    "E", (bonus, value, _) => { bonus.OperationName = value; }
                },
                {
                    "F", (bonus, value, utils) => { bonus.Amount = utils.GetDouble(value); }
                },
                {
                    "G", (bonus, value, utils) => { bonus.StartDate = utils.GetDateTime(value); }
                },
                {
                    "H", (bonus, value, utils) => { bonus.FinishDate = utils.GetDateTime(value); }
                },
                {
                    "I", (bonus, value, utils) => { bonus.ExpenseDate = utils.GetDateTime(value); }
                }
            };

        public List<BonusData> GetBonuses(List<List<ImportDataDto>> importData)
        {
            var parsingUtils = new ExcelParsingUtils();

            var dataParser = new ImportDataParser<BonusData>(parsingUtils);

            var bonuses = dataParser.Parse(importData, _excelConfig);
            return Validate(bonuses) ? bonuses : null;
        }

        /// <summary>
        /// Returns false for a null or empty list, for any row without Amount, and for any row with
        /// none of the three dates. Dates are not checked against the operation. For example,
        /// Amount 100 with only ExpenseDate passes even when column E names an accrual.
        /// </summary>
        private bool Validate(List<BonusData> bonuses)
        {
            if (bonuses == null) return false;
            if (bonuses.Count == 0) return false;

            foreach (var bonus in bonuses)
            {
                if (!bonus.Amount.HasValue) return false;
                if (!bonus.StartDate.HasValue && !bonus.FinishDate.HasValue && !bonus.ExpenseDate.HasValue)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
