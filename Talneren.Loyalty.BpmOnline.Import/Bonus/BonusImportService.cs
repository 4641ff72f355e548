/*
 * Entry point for a bonus import. It converts the parsed spreadsheet rows into BonusData, rejects
 * the batch if validation fails, and otherwise starts AddBonusService on a background task. A
 * successful result here means only that the import was started; per-row results go to the logger
 * and the final reminder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talneren.Loyalty.BpmOnline.Import.Parser;

namespace Talneren.Loyalty.BpmOnline.Import.Bonus
{
    using System;
    using System.Collections.Generic;

    public class BonusImportService : IImportService
    {
        private readonly AddBonusService _addBonusService;

        public BonusImportService(AddBonusService addBonusService)
        {
            _addBonusService = addBonusService;
        }

        public ImportResult Import(List<List<ImportDataDto>> importData)
        {
            try
            {
                var converter = new ImportDataToBonusDataConverter();
                var bonuses = converter.GetBonuses(importData);

                // The converter returns null for any validation failure, which is reported to the
                // caller as a wrong template.
                if (bonuses == null)
                {
                    return new ImportResult(false, "Выбран некорректный шаблон");    
                }
                
                StartImport(bonuses);
                return new ImportResult(true);
            }
            catch (Exception e)
            {
                return new ImportResult(false, e.Message);
            }
        }

        private void StartImport(List<BonusData> bonuses)
        {
            // The Task is neither awaited nor kept, and the ImportResult returned by AddBonuses is
            // discarded. AddBonuses catches its own exceptions, so this method returns before any
            // row is written.
            Task.Run(() => { _addBonusService.AddBonuses(bonuses); });
        }
    }
}
