/*
 * Turns a purchase's bonus payment into a BonusExpense, after checking that the contact holds
 * enough points of that bonus type at the purchase date. PayByBonus can first remove the expenses
 * already linked to the purchase. It then looks only at the first payment of type Bonus and
 * returns an empty list when there is none, or a list with one expense otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Talneren.Common;
using Talneren.Loyalty.Processing.Application.Services.BonusBalance;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public class CreateExpenseByBonusPaymentService: ICreateExpenseByBonusPaymentService
    {
        private readonly IStorage _storage;
        private readonly IBonusBalanceService _bonusBalanceService;

        public CreateExpenseByBonusPaymentService(IStorage storage, IBonusBalanceService bonusBalanceService)
        {
            _storage = storage;
            _bonusBalanceService = bonusBalanceService;
        }

        public Result<List<BonusExpense>> PayByBonus(Purchase purchase, bool removeOld)
        {
            if (removeOld)
            {
                RemoveExpenses(purchase);
            }
            
            var list = new List<BonusExpense>(1);
            var payment = purchase.Payments.FirstOrDefault(p => p.Type == PaymentType.Bonus);
            if (payment != null)
            {
                // The balances are keyed by bonus type code, so an entry must exist for the
                // payment's code.
                var balance = _bonusBalanceService.GetBalance(purchase.Date, purchase.Contact.Id)[payment.BonusType.Code];
                // Equal amounts pass: a balance of 100 covers a payment of 100, while a balance of
                // 99.5 fails with not_enough_bonus and adds no expense.
                if ((double) balance.Balance < payment.Amount)
                {
                    return Result.Fail<List<BonusExpense>>("not_enough_bonus");
                }
                
                var bonusExpense = new BonusExpense(purchase.Contact, Money.FromDouble(payment.Amount), purchase.Date, payment.BonusType, purchase);
                _storage.BonusExpense.Add(bonusExpense);
                list.Add(bonusExpense);
            }

            return list;
        }

        private void RemoveExpenses(Purchase purchase)
        {
            var expenses = _storage.BonusExpense.Where(b => b.Purchase == purchase);
            _storage.BonusExpense.RemoveRange(expenses);
        }
    }
}
