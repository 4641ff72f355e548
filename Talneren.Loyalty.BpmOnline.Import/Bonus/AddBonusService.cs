/*
 * Imports a list of bonus rows into SmrBonusMovement records. AddBonuses first loads three lookup
 * tables from the database: bonus type code to Id, brand code to Id, and operation name to Id. For
 * each row it then resolves type, operation and contact, and inserts a record only when all three
 * resolve. A failing row writes log messages prefixed with its row number and does not stop the
 * loop. At the end a reminder with the success and total counts is created. FillDictionaries must
 * run before any AddBonus call, because every lookup reads the dictionaries it fills.
 */
namespace Talneren.Loyalty.BpmOnline.Import.Bonus
{
    using Talneren.Loyalty.BpmOnline.Import.Extension;
    using System;
    using System.Collections.Generic;
    using Terrasoft.Core;
    using Terrasoft.Core.DB;

    public class AddBonusService
    {
        private readonly UserConnection _userConnection;
        private readonly BpmRemindingService _remindingService;
        private readonly IImportLogger _logger;

        /// <summary>
        /// Lookup tables filled by FillDictionaries; they stay null until AddBonuses has run, so
        /// lookups before then throw.
        /// </summary>
        private Dictionary<string, Guid> _bonusTypes;
        private Dictionary<string, Guid> _brands;
        private Dictionary<string, Guid> _operations;

        /// <summary>
        /// Row number shared by all log messages of the current row; set in the loop before
        /// AddBonus so that nested lookups can log without passing it along.
        /// </summary>
        private int _rowNumber;

        public AddBonusService(UserConnection userConnection, BpmRemindingService remindingService, IImportLogger logger)
        {
            _userConnection = userConnection;
            _remindingService = remindingService;
            _logger = logger;
        }

        /// <summary>
        /// Returns success whenever the loop and the reminder complete, even if every row failed,
        /// because per-row failures are caught and logged inside AddBonus. Failure is returned only
        /// for exceptions that escape, such as a duplicate code while loading dictionaries or an
        /// error creating the reminder. An empty list skips the loop and still creates a "0 of 0"
        /// reminder.
        /// </summary>
        public ImportResult AddBonuses(List<BonusData> bonuses)
        {
            try
            {
                FillDictionaries();
                var successAddBonusesCount = 0;
                var bonusesCount = bonuses.Count;
                for (var index = 0; index < bonusesCount; index++)
                {
                    // Offset of 2 from the list index: the first bonus (index 0) logs as "2: ...",
                    // the fifth as "6: ...".
                    _rowNumber = index + 2;
                    var result = AddBonus(bonuses[index]);
                    if (result)
                        successAddBonusesCount++;
                }
                // Runs only after every row was tried; an exception thrown earlier returns failure
                // without any reminder.
                SendReminding(successAddBonusesCount, bonusesCount);
                return new ImportResult(true);
            }
            catch (Exception e)
            {
                return new ImportResult(false, e.Message);
            }
        }

        private string GenerateLogMessage(string text)
        {
            return $"{_rowNumber}: {text}";
        }
        
        private void FillDictionaries()
        {
            _bonusTypes = GetBonusTypes();
            _brands = GetBrands();
            _operations = GetOperations();
        }

        private void SendReminding(int successAddBonusesCount, int bonusesCount)
        {
            var reminderCaption = _remindingService.GenerateCaption(successAddBonusesCount, bonusesCount);
            _remindingService.CreateReminding(Constants.RemindingType.Bonus, reminderCaption);
        }

        /// <summary>
        /// All three lookups run even when an earlier one fails, so each missing piece gets its own
        /// log line before the general "not added" line. The message is built before the try so
        /// that the catch logs with the same row number. Returns false on any missing Id or
        /// exception. A null TypeCode or OperationName makes Dictionary.ContainsKey throw
        /// ArgumentNullException, which is caught here.
        /// </summary>
        private bool AddBonus(BonusData bonus)
        {
            var logMessage = GenerateLogMessage("Запись не добавлена");
            try
            {
                var typeId = GetBonusTypeId(bonus.TypeCode);
                var operationId = GetOperationId(bonus.OperationName);
                var contactId = GetContact(bonus.MobilePhone, bonus.Email, bonus.BrandCode);

                if (typeId != Guid.Empty && operationId != Guid.Empty && contactId != Guid.Empty)
                {
                    InsertBonus(bonus, contactId, typeId, operationId);
                    return true;
                }

                _logger.Write(logMessage);
            }
            catch (Exception e)
            {
                _logger.Write(logMessage, e.Message);
            }

            return false;
        }

        /// <summary>
        /// Which date columns are set depends on the operation. Accrual sets StartDate and
        /// FinishDate, Expense sets only ExpenseDate, and any other operation sets no date. Amount
        /// is set in every case.
        /// </summary>
        private void InsertBonus(BonusData bonus, Guid contactId, Guid typeId, Guid operationId)
        {
            var schema = _userConnection.EntitySchemaManager.GetInstanceByName("SmrBonusMovement");
            var bonusEntity = schema.CreateEntity(_userConnection);
            bonusEntity.UseAdminRights = false;
            bonusEntity.SetDefColumnValues();
            bonusEntity.SetColumnValue("ContactId", contactId);
            bonusEntity.SetColumnValue("TypeId", typeId);
            bonusEntity.SetColumnValue("MovementOperationId", operationId);
            if (operationId == Constants.BonusMovementOperation.Accrual)
            {
                bonusEntity.SetColumnValue("StartDate", bonus.StartDate);
                bonusEntity.SetColumnValue("FinishDate", bonus.FinishDate);
            }

            if (operationId == Constants.BonusMovementOperation.Expense)
            {
                bonusEntity.SetColumnValue("ExpenseDate", bonus.ExpenseDate);
            }

            bonusEntity.SetColumnValue("Amount", bonus.Amount);
            bonusEntity.Save(false);
        }

        /// <summary>
        /// A null or empty code falls back to the default brand. A non-empty code that is not in
        /// the dictionary is logged and returns Guid.Empty, and the contact search then filters on
        /// that empty brand Id.
        /// </summary>
        private Guid GetBrandId(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return Constants.DefaultBrand.Id;
            }

            if (_brands.ContainsKey(code))
            {
                return _brands[code];
            }
            _logger.Write(GenerateLogMessage("Бренд с кодом " + code + " не найден."));
            return Guid.Empty;
        }

        private Guid GetBonusTypeId(string code)
        {
            if (_bonusTypes.ContainsKey(code))
            {
                return _bonusTypes[code];
            }
            _logger.Write(GenerateLogMessage("Тип с кодом " + code + " не найден."));
            return Guid.Empty;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated Code, and GetString throws on a null Code. Either
        /// one aborts the whole import through the catch in AddBonuses.
        /// </summary>
        private Dictionary<string, Guid> GetBonusTypes()
        {
            var dict = new Dictionary<string, Guid>();
            var select = new Select(_userConnection)
                .Column("Code").Column("Id")
                .From("SmrBonusType");
            select.SpecifyNoLockHints(true);
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var code = reader.GetString(0);
                        var id = reader.GetGuid(1);
                        dict.Add(code, id);
                    }
                }
            }

            return dict;
        }

        private Dictionary<string, Guid> GetBrands()
        {
            var dict = new Dictionary<string, Guid>();
            var select = new Select(_userConnection)
                .Column("Code").Column("Id")
                .From("SmrBrand");
            select.SpecifyNoLockHints(true);
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var code = reader.GetString(0);
                        var id = reader.GetGuid(1);
                        dict.Add(code, id);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Builds the name lookup from two sources. Base operation names are added first with Add,
        /// so a duplicate base name throws. Names from the localization table are then written with
        /// the indexer, mapped to their RecordId. They add new keys or overwrite base keys without
        /// throwing, so a row may name an operation in any stored language.
        /// </summary>
        private Dictionary<string, Guid> GetOperations()
        {
            var dict = new Dictionary<string, Guid>();
            var coreOperationSelect = new Select(_userConnection)
                .Column("Name").Column("Id")
                .From("SmrBonusMovementOperation");
            coreOperationSelect.SpecifyNoLockHints(true);
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = coreOperationSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var code = reader.GetString(0);
                        var id = reader.GetGuid(1);
                        dict.Add(code, id);
                    }
                }
            }
            
            var customOperationSelect = new Select(_userConnection)
                .Column("Name").Column("RecordId")
                .From("SysSmrBonusMovementOperationLcz");
            customOperationSelect.SpecifyNoLockHints(true);
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = customOperationSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var code = reader.GetString(0);
                        var id = reader.GetGuid(1);
                        dict[code] = id;
                    }
                }
            }

            return dict;
        }

        private Guid GetOperationId(string name)
        {
            if (_operations.ContainsKey(name))
            {
                return _operations[name];
            }
            _logger.Write(GenerateLogMessage("Операция с названием " + name + " не найдена."));
            return Guid.Empty;
        }

        /// <summary>
        /// Searches in three steps within the resolved brand: a contact matching both phone and
        /// email, then phone only, then email only. Example: phone "123" and email "a@b" first look
        /// for both. If no contact has both, the first contact with phone "123" is used; failing
        /// that, the first with email "a@b". A null field is skipped by the filter extension, but
        /// an empty string still adds a filter on "".
        /// </summary>
        private Guid GetContact(string mobilePhone, string email, string brandCode)
        {
            if (string.IsNullOrEmpty(mobilePhone) && string.IsNullOrEmpty(email))
            {
                _logger.Write(GenerateLogMessage("Не заполнены поля Email и Мобильный телефон"));
                return Guid.Empty;
            }

            var brandId = GetBrandId(brandCode);
            var uniqueContactSelect = GetContactSelect(brandId)
                .AddMobilePhoneFilter(mobilePhone)
                .AddEmailFilter(email);
            // The code treats Guid.Empty as "no matching contact" for each of these scalar
            // queries.
            var contactId = uniqueContactSelect.ExecuteScalar<Guid>();
            if (contactId != Guid.Empty)
                return contactId;
            if (!string.IsNullOrEmpty(mobilePhone))
            {
                var mobilePhoneContactSelect = GetContactSelect(brandId)
                    .AddMobilePhoneFilter(mobilePhone);
                contactId = mobilePhoneContactSelect.ExecuteScalar<Guid>();
                if (contactId != Guid.Empty)
                    return contactId;
            }

            if (!string.IsNullOrEmpty(email))
            {
                var emailContactSelect = GetContactSelect(brandId)
                    .AddEmailFilter(email);
                contactId = emailContactSelect.ExecuteScalar<Guid>();
            }

            // Reached with Guid.Empty only after every applicable step found nothing.
            if (contactId == Guid.Empty)
            {
                _logger.Write(GenerateLogMessage("Контакт не найден."));
            }

            return contactId;
        }

        /// <summary>
        /// Base query shared by the three contact searches: first Id among contacts of the given
        /// brand. Top(1) without ordering means that when several contacts match, any one of them
        /// may be returned. The extension methods append further conditions with And.
        /// </summary>
        private Select GetContactSelect(Guid brandId)
        {
            return (Select) new Select(_userConnection)
                .Top(1)
                .Column("Id")
                .From("Contact")
                .Where("BrandId").IsEqual(Column.Parameter(brandId));
        }
    }
}
