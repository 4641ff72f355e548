/*
 * Answers a bonus balance query. It loads the contact's charges and expenses dated before the
 * query date from storage, read-only and sorted by date. It then passes them to the balance
 * calculation service.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.Services.BonusBalance;

namespace Talneren.Loyalty.Processing.Application.Queries.BonusBalance
{
    public class BonusBalanceQueryHandler : IQueryHandler<BonusBalanceQuery, double>
    {
        private readonly IStorage _storage;
        private readonly ICalculateBonusBalanceService _calculateBonusBalanceService;

        public BonusBalanceQueryHandler(IStorage storage, ICalculateBonusBalanceService calculateBonusBalanceService)
        {
            _storage = storage;
            _calculateBonusBalanceService = calculateBonusBalanceService;
        }

        public double Ask(BonusBalanceQuery query)
        {
            // Only charges that started strictly before the query date count. Expired ones are
            // still loaded because earlier expenses may have drawn from them.
            var charges = _storage.BonusCharge
                .AsNoTracking()
                .Where(c => c.StartDate < query.Date && c.ContactId == query.ContactId)
                .OrderBy(c => c.StartDate)
                .Select(c => new ChargeDto
                {
                    Amount = c.Amount,
                    FinishDate = c.FinishDate,
                    StartDate = c.StartDate
                })
                .ToList();

            // A contact with no earlier charges has a balance of 0, so expenses aren't loaded.
            if (charges.Count == 0)
            {
                return 0;
            }

            // Expenses are matched through the Contact navigation rather than a ContactId column.
            var expenses = _storage.BonusExpense
                .AsNoTracking()
                .Where(e => e.Date < query.Date && e.Contact.Id == query.ContactId)
                .OrderBy(c => c.Date)
                .Select(e => new ExpenseDto
                {
                    Amount = e.Amount,
                    Date = e.Date
                })
                .ToList();

            return _calculateBonusBalanceService.CalculateBalance(charges, expenses, query.Date);
        }
    }
}
