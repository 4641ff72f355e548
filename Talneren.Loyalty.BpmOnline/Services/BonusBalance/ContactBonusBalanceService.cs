/*
 * Turns bonus movements into balances per contact and per type, and finds the balances that differ
 * from the saved ones. Each balance comes from BonusMovementStorage rows passed through
 * CalculateBonusBalanceService, and its total adds the charges that have not started yet.
 * GetChangedBonusBalances pairs every Contact Id with every SmrBonusType Id. It compares each pair
 * against ContactBonusBalanceStorage.GetAll and keeps the pairs that are new or changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Talneren.Tools;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class ContactBonusBalanceService
	{
		private readonly UserConnection _userConnection;
		private readonly BonusMovementStorage _bonusMovementStorage;
		private readonly ContactBonusBalanceStorage _contactBonusBalanceStorage;
		
		public ContactBonusBalanceService(UserConnection userConnection,
			BonusMovementStorage bonusMovementStorage, ContactBonusBalanceStorage contactBonusBalanceStorage) {
			_userConnection = userConnection;
			_bonusMovementStorage = bonusMovementStorage;
			_contactBonusBalanceStorage = contactBonusBalanceStorage;
		}
		
		/// <summary>
		/// Получить сумму бонусов у пользователей расчитанную из начислений и расходов
		/// </summary>
		private IDictionary<Guid, IList<ContactBalanceDto>> GetBonusBalanceFromBonusMovement() {
			var result = new Dictionary<Guid, IList<ContactBalanceDto>>();
			foreach (var contactBonuses in _bonusMovementStorage.GetBonusMovements()) {
				if (!result.TryGetValue(contactBonuses.Key, out var bonusList)) {
					bonusList = new List<ContactBalanceDto>();
					result.Add(contactBonuses.Key, bonusList);
				}
				foreach (var contactBonus in contactBonuses.Value) {

					double balance = 0;
					double totalBalance = 0;
					// The current UTC time is the balance date. CalculateBalance only uses up
					// charges that started before it, so the later sum over future charges still
					// sees their full amounts.
					if (contactBonus.Charges != null) {
						balance = CalculateBonusBalanceService.CalculateBalance(contactBonus.Charges,
							contactBonus.Expenses, DateTime.UtcNow);

						// Сумма будущих начислений и доступного баланса
						totalBalance = contactBonus.Charges.Where(c => c.StartDate >= DateTime.UtcNow).Sum(c => c.Amount) + balance;	
					}
					
					bonusList.Add(new ContactBalanceDto {
						ContactId = contactBonus.ContactId,
						TypeId = contactBonus.TypeId,
						Balance = balance,
						TotalBalance = totalBalance
					});
				}
			}

			return result;
		}
		
		/// <summary>
		/// Получить доступный баланс и сумму доступного баланса с будущими бонусами для контакта
		/// </summary>
		public ContactBalanceDto GetBonusBalanceByContactId(Guid contactId, Guid typeId, DateTime date) {
			var bonuses = _bonusMovementStorage.GetBonusesByContactId(contactId, typeId);
			double balance = 0, totalBalance = 0;
			// A contact/type with no charges gets zero for both figures, even if it has expenses.
			if (bonuses.Charges != null && bonuses.Charges.Count > 0) {
				balance = CalculateBonusBalanceService.CalculateBalance(bonuses.Charges, bonuses.Expenses,
					date);
				// Example: a balance of 30 plus one charge of 40 starting at or after the date
				// gives a TotalBalance of 70.
				totalBalance = bonuses.Charges.Where(c => c.StartDate >= date).Sum(c => c.Amount) + balance;
			}
			return new ContactBalanceDto {
				ContactId = contactId,
				TypeId = typeId, 
				Balance = balance,
				TotalBalance = totalBalance
			};
		}

		/// <summary>
		/// Получить сохрненный баланс списания бонусов с контакта 
		/// </summary>
		private IDictionary<Guid, IList<ContactBalanceDto>> GetSavedBonusBalanceFromContact() {
			return _contactBonusBalanceStorage.GetAll();
		}
		
		/// <summary>
		/// Получить изменившийся балансы бонусов
		/// </summary>
		public IList<ContactBalanceDto> GetChangedBonusBalances() {
			var contactIds = GetContactIds();
			var bonusTypeIds = GetBonusTypeIds();
			var movementBonuses = GetBonusBalanceFromBonusMovement();
			var contactBonuses = GetSavedBonusBalanceFromContact();
			var result = new List<ContactBalanceDto>();
			// Every contact is paired with every bonus type, so 3 contacts and 2 types give 6
			// candidates. Pairs with no movements are compared as zero balances.
			foreach (var contactId in contactIds) {
				if (!movementBonuses.TryGetValue(contactId, out var mbList)) {
					mbList = new List<ContactBalanceDto>(0);
				}
				if (!contactBonuses.TryGetValue(contactId, out var cbList)) {
					cbList = new List<ContactBalanceDto>(0);
				}
				foreach (var bonusTypeId in bonusTypeIds) {
					var movementBonus =
						mbList.FirstOrDefault(b => b.TypeId == bonusTypeId) ?? new ContactBalanceDto {
							ContactId = contactId,
							TypeId = bonusTypeId,
							Balance = 0, TotalBalance = 0
						};
					var contactBonus = cbList.FirstOrDefault(b => b.TypeId == bonusTypeId);
					// No saved record means a first calculation, and the pair is returned whatever
					// its values.
					movementBonus.IsFirstCalculation = contactBonus == null;

					// Short-circuit evaluation keeps contactBonus from being read when it is null.
					// Differences up to 0.001 count as equal, so a saved 10.0 against a computed
					// 10.0005 is not reported.
					if (movementBonus.IsFirstCalculation.Value || 
						Math.Abs(movementBonus.Balance - contactBonus.Balance) > 0.001 ||
						Math.Abs(movementBonus.TotalBalance - contactBonus.TotalBalance) > 0.001) {
							
						result.Add(movementBonus);
					}
				}
			}

			return result;
		}
		
		/// <summary>
		/// Получить справочник типов бонусов
		/// </summary>
		IList<Guid> GetBonusTypeIds() {
			// Reads every bonus type Id with no-lock hints, in the order the database returns
			// them.
			List<Guid> result = new List<Guid>();
			Select select = new Select(_userConnection).From("SmrBonusType").Column("Id");
			select.SpecifyNoLockHints(true);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					while (dataReader.Read()) {
						result.Add(dataReader.GetGuid(0));
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Loads every contact Id the same way, so each GetChangedBonusBalances call reads the
		/// whole Contact table.
		/// </summary>
		IList<Guid> GetContactIds() {
			List<Guid> result = new List<Guid>();
			Select select = new Select(_userConnection).From("Contact").Column("Id");
			select.SpecifyNoLockHints(true);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					while (dataReader.Read()) {
						result.Add(dataReader.GetGuid(0));
					}
				}
			}
			return result;
		}
	}
}
