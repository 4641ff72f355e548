/*
 * Answers a bonus balance query for one contact as of a date. It loads the contact's charges
 * ordered by start date and, if there are any, the expenses dated before the query date, ordered
 * by date. Charges that started before the date go with those expenses to
 * ICalculateBonusBalanceService. Charges starting on or after the date are then added to that
 * balance to form the total.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.BonusBalance
{
    public class BonusBalanceQueryHandler : IQueryHandler<BonusBalanceQuery, BonusBalanceResultDto>
    {
        private readonly IStorage _storage;
        private readonly ICalculateBonusBalanceService _calculateBonusBalanceService;

        public BonusBalanceQueryHandler(IStorage storage, ICalculateBonusBalanceService calculateBonusBalanceService)
        {
            _storage = storage;
            _calculateBonusBalanceService = calculateBonusBalanceService;
        }

        public BonusBalanceResultDto Ask(BonusBalanceQuery query)
        {
            var charges = _storage.BonusCharge.AsNoTracking()
                .Where(c => c.ContactId == query.ContactId)
                .OrderBy(c => c.StartDate)
                .Select(c => new ChargeDto
                {
                    Amount = c.Amount,
                    FinishDate = c.FinishDate,
                    StartDate = c.StartDate
                })
                .ToList();
            // With no charges both balances stay 0 and expenses are never queried.
            if (charges.Count == 0)
            {
                return new BonusBalanceResultDto();
            }
            // Expenses on or after the query date are left out, so they reduce neither balance.
            var expenses = _storage.BonusExpense.AsNoTracking()
                .Where(e => e.Date < query.Date && e.Contact.Id == query.ContactId)
                .OrderBy(c => c.Date)
                .Select(e => new ExpenseDto
                {
                    Amount = e.Amount,
                    Date = e.Date
                })
                .ToList();

            // Only charges started strictly before the date are passed; the service lowers the
            // Amount of these freshly projected DTOs in place.
            var balance = _calculateBonusBalanceService
                .CalculateBalance(charges.Where(c => c.StartDate < query.Date).ToList(), expenses, query.Date);
            // Example: a balance of 30 plus later charges of 50 and 20 gives a total of 100.
            var total = charges.Where(c => c.StartDate >= query.Date).Sum(c => c.Amount) + balance;
            return new BonusBalanceResultDto
            {
                BonusBalance = balance,
                TotalBonusBalance = total
            };
        }
    }

    /// <summary>
    /// Both values default to 0, which is the result when the contact has no charges.
    /// </summary>
    public class BonusBalanceResultDto
    {
        public double BonusBalance { get; set; }

        public double TotalBonusBalance { get; set; }
    }
}
