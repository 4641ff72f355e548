/*
 * Connects ContactBonusBalanceService calculations to ContactBonusBalanceStorage. It reads a
 * balance computed for a contact and type at a date, and it saves recalculated balances either for
 * one contact and type or for all changed balances in one batched call. An empty type id is
 * replaced with the main bonus type before any calculation.
 */
using System;
using Terrasoft.Common;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
    public class ContactBonusBalanceUpdateService : IContactBonusBalanceUpdateService
    {
        private readonly ContactBonusBalanceStorage _contactBonusBalanceStorage;
        private readonly ContactBonusBalanceService _contactBonusBalanceService;

        public ContactBonusBalanceUpdateService(ContactBonusBalanceStorage contactBonusBalanceStorage, ContactBonusBalanceService contactBonusBalanceService)
        {
            _contactBonusBalanceStorage = contactBonusBalanceStorage;
            _contactBonusBalanceService = contactBonusBalanceService;
        }

        public BonusBalanceDto GetBonusBalance(Guid bonusBalanceId, DateTime date)
        {
            // The id must point to a row with both ids set. Otherwise GetById returns null and the
            // next line throws NullReferenceException.
            var contactBalance = _contactBonusBalanceStorage.GetById(bonusBalanceId);
            return GetBonusBalance(contactBalance.ContactId, contactBalance.TypeId, date);
        }

        public BonusBalanceDto GetBonusBalance(Guid contactId, Guid typeId, DateTime date)
        {
            if (GuidUtilities.IsEmpty(typeId))
            {
                typeId = Constants.BonusType.Main;
            }

            var contactBalance = _contactBonusBalanceService.GetBonusBalanceByContactId(contactId, typeId, date);

            var bonusBalance = new BonusBalanceDto()
            {
                BonusBalance = contactBalance.Balance,
                TotalBonusBalance = contactBalance.TotalBalance
            };

            return bonusBalance;
        }

        public void CalculateAndUpdateBonusBalance(Guid contactId, Guid typeId)
        {
            if (GuidUtilities.IsEmpty(typeId))
            {
                typeId = Constants.BonusType.Main;
            }

            // The calculation uses the current UTC time. Save then picks an insert or an update
            // from IsFirstCalculation or an existence check.
            var contactBalance = _contactBonusBalanceService.GetBonusBalanceByContactId(contactId, typeId, DateTime.UtcNow);

            _contactBonusBalanceStorage.Save(contactBalance);
        }

        public void CalculateAndUpdateAllBonusBalances()
        {
            // The changed balances go through the batched save, up to 500 statements per query.
            var contactBalances = _contactBonusBalanceService.GetChangedBonusBalances();
            _contactBonusBalanceStorage.Save(contactBalances);
        }
    }
}
