/*
 * Builds a contact's bonus balance per bonus type as of a given date. Types, charges and earlier
 * expenses are each read once without tracking and split by type in memory. Charges already
 * started go with the expenses to ICalculateBonusBalanceService for the spendable balance, and
 * charges not yet started are added on for the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.PersonalArea.Domain;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Services.BonusBalance
{
	public class BonusBalanceDto
	{
		[SwaggerSchema("Бонусный баланс (количество бонусных баллов, которые можно потратить, если нет доп. ограничений по сумме чека)")]
		public double Balance { get; set; }

		[SwaggerSchema("Общий Бонусный баланс (BonusBalance + сумма будущих начислений)")]
		public double TotalBalance { get; set; }
	}

	public class BonusBalanceService : IBonusBalanceService
	{
		private readonly IStorage _storage;
		private readonly ICalculateBonusBalanceService _calculateBonusBalanceService;

		public BonusBalanceService(IStorage storage, ICalculateBonusBalanceService calculateBonusBalanceService)
		{
			_storage = storage;
			_calculateBonusBalanceService = calculateBonusBalanceService;
		}

		public Dictionary<string, BonusBalanceDto> GetBalance(DateTime date, Guid contactId)
		{
			var bonusTypes = _storage.BonusType.AsNoTracking().ToList();
			var dictionary = new Dictionary<string, BonusBalanceDto>(bonusTypes.Count);
			
			// Charges are not limited by date here, so those starting on or after the date stay
			// available for TotalBalance.
			var charges = _storage.BonusCharge.AsNoTracking()
				.Where(c => c.ContactId == contactId)
				.OrderBy(c=>c.StartDate)
				.Select(c => new ChargeDto { Amount = c.Amount, FinishDate = c.FinishDate, StartDate = c.StartDate, TypeId = c.TypeId }).ToList();

			var expenses = _storage.BonusExpense.AsNoTracking()
				.Where(e => e.Date < date && e.Contact.Id == contactId)
				.OrderBy(c=>c.Date)
				.Select(e => new ExpenseDto { Amount = e.Amount, Date = e.Date, TypeId = e.TypeId }).ToList();

			foreach (var bonusType in bonusTypes)
			{
				var bonusTypeCharges = charges.Where(c => c.TypeId == bonusType.Id).ToList();
				var info = new BonusBalanceDto();
				// A type with no charges keeps both values at 0.
				if (bonusTypeCharges.Count > 0)
				{
					var bonusTypeExpenses = expenses.Where(c => c.TypeId == bonusType.Id).ToList();
					var balance = _calculateBonusBalanceService.CalculateBalance(
						bonusTypeCharges.Where(c => c.StartDate < date).ToList(), bonusTypeExpenses, date);
					// Example: an active charge of 100, an expense of 30 made during it, and a
					// charge of 50 starting later give Balance 70 and TotalBalance 120.
					var totalBalance = bonusTypeCharges.Where(c => c.StartDate >= date)
						                   .Sum(c => c.Amount) + balance;
					
					info.Balance = Math.Round(balance, 2);
					info.TotalBalance = Math.Round(totalBalance, 2);
				}

				// Add throws if two bonus types share a code.
				dictionary.Add(bonusType.Code, info);
			}

			return dictionary;
		}
	}
}
