/*
 * Computes a contact's bonus balance for each bonus type as of a given date, and caches the result
 * briefly. GetBalance loads every bonus type, the contact's charges, and the contact's expenses
 * dated before the date. It then groups them per type and passes the already-started charges and
 * the expenses to ICalculateBonusBalanceService. Charges that start on or after the date are added
 * on top to give the available amount. The finished dictionary is stored in ICache for five
 * seconds, under a key built from the contact and the date's ticks.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.Processing.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using Domain = Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    public class BonusBalanceService : IBonusBalanceService
    {
        private readonly IStorage _storage;
        private readonly ICache _cache;
        private readonly ICalculateBonusBalanceService _calculateBonusBalanceService;

        public BonusBalanceService(
            IStorage storage,
            ICache cache,
            ICalculateBonusBalanceService calculateBonusBalanceService)
        {
            _storage = storage;
            _cache = cache;
            _calculateBonusBalanceService = calculateBonusBalanceService;
        }

        /// <summary>
        /// Returns a map from bonus type code to its balance info. Every bonus type gets an entry,
        /// and a type with no charges at all gets a default BonusBalanceInfo.
        /// </summary>
        public Dictionary<string, BonusBalanceInfo> GetBalance(DateTime date, Guid contactId)
        {
            var bonusTypes = _storage.BonusType.AsNoTracking().ToList();
            var dict = new Dictionary<string, BonusBalanceInfo>(bonusTypes.Count);
            // The key uses the exact ticks, so two calls whose dates differ by a single tick do
            // not share a cache entry.
            var key = $"Balance_{contactId}_{date.Ticks}";
            var cache = _cache.Get<Dictionary<string, BonusBalanceInfo>>(key);
            if (cache != null)
            {
                return cache;
            }
            // Charges are loaded regardless of date, because charges starting after the date still
            // count toward the available amount below.
            var charges = _storage.BonusCharge
                .AsNoTracking()
                .Where(c => c.ContactId == contactId)
                .OrderBy(c => c.StartDate)
                .Select(c => new ChargeDto
                {
                    Amount = c.Amount,
                    FinishDate = c.FinishDate,
                    StartDate = c.StartDate,
                    TypeId = c.TypeId
                })
                .ToList();
            var expenses = _storage.BonusExpense
                .AsNoTracking()
                .Where(e => e.Date < date && e.Contact.Id == contactId)
                .OrderBy(c => c.Date)
                .Select(e => new ExpenseDto
                {
                    Amount = e.Amount,
                    Date = e.Date,
                    TypeId = e.TypeId
                })
                .ToList();
            foreach (var bonusType in bonusTypes)
            {
                // Проверка для оптимизации работы
                var chargesBalance = charges.Where(c => c.TypeId == bonusType.Id).ToList();
                if (chargesBalance.Count > 0)
                {
                    var expensesBalance = expenses.Where(c => c.TypeId == bonusType.Id).ToList();
                    // Only charges that started before the date take part in the balance
                    // calculation; expenses were already limited to before the date by the query.
                    var balance = _calculateBonusBalanceService
                        .CalculateBalance(chargesBalance.Where(c => c.StartDate < date).ToList(), expensesBalance, date);
                    // Example: a calculated balance of 100 plus a charge of 30 starting after the
                    // date gives an available amount of 130, while the balance stays 100.
                    var available = chargesBalance.Where(c => c.StartDate >= date).Sum(c => c.Amount) + balance;
                    dict.Add(bonusType.Code, new BonusBalanceInfo(
                        Talneren.Loyalty.Processing.Domain.Money.FromDouble(balance),
                        Talneren.Loyalty.Processing.Domain.Money.FromDouble(available)));
                }
                else
                {
                    dict.Add(bonusType.Code, new BonusBalanceInfo());
                }
            }
            _cache.Set(key, dict, TimeSpan.FromSeconds(5));
            return dict;
        }
    }
}
