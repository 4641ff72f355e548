/*
 * Computes a bonus balance at a date from dated charges, each usable only between its start and
 * finish, and from dated expenses. It first gathers the charges active at the date. It then adds,
 * transitively, every expense inside a gathered charge and every charge active at such an expense.
 * Each gathered expense is spent, oldest first, from the soonest-expiring charges active on its
 * date. The result is what remains in charges still active at the date. The passed DTOs are
 * changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.Queries.BonusBalance
{
    public class CalculateBonusBalanceService : ICalculateBonusBalanceService
    {
        /// <summary>
        /// Example: charge A of 100 runs Jan 1 to Jun 1, charge B of 50 runs Feb 1 to Dec 31, there
        /// is an expense of 120 on Mar 1, and the date is Jul 1. Only B is active; its window pulls
        /// in the expense, which pulls in A. The expense takes 100 from A, which finishes earlier,
        /// then 20 from B, giving 30.
        /// </summary>
        public double CalculateBalance(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date)
        {
            charges = charges
                .Where(c => c.StartDate < date)
                .OrderBy(c => c.StartDate)
                .ToList();
            expenses = expenses
                .Where(c => c.Date < date)
                .OrderBy(c => c.Date)
                .ToList();
            var bonusDtoSet = FindAllInvolvedBonuses(charges, expenses, date);

            ApplyExpenses(bonusDtoSet.Charges, bonusDtoSet.Expenses);

            return ActiveChargesForDate(bonusDtoSet.Charges, date).Sum(c => c.Amount);
        }

        private BonusDtoSet FindAllInvolvedBonuses(
            IList<ChargeDto> charges,
            IList<ExpenseDto> expenses,
            DateTime date)
        {
            var resultingCharges = ActiveChargesForDate(charges, date);
            SetInvolveInCalculate(resultingCharges);
            var resultingExpenses = new List<ExpenseDto>(10);

            // Count is re-read on each pass, so charges appended inside the loop are also scanned
            // for their expenses.
            for (var i = 0; i < resultingCharges.Count; i++)
            {
                var charge = resultingCharges[i];
                var currentExpenses = expenses.Where(e =>
                        e.Date > charge.StartDate && e.Date < charge.FinishDate && !e.IsInvolvedInCalculate)
                    .ToList();
                resultingExpenses.AddRange(currentExpenses);
                SetInvolveInCalculate(resultingExpenses);

                foreach (var expense in currentExpenses)
                {
                    var currentCharges = charges.Where(c =>
                            c.StartDate < expense.Date && c.FinishDate > expense.Date && !c.IsInvolvedInCalculate)
                        .ToList();
                    resultingCharges.AddRange(currentCharges);
                    SetInvolveInCalculate(resultingCharges);
                }
            }

            return new BonusDtoSet
            {
                Charges = resultingCharges,
                Expenses = resultingExpenses
            };
        }

        private void SetInvolveInCalculate(IEnumerable<CalculateDto> items)
        {
            foreach (var charge in items)
            {
                charge.IsInvolvedInCalculate = true;
            }
        }

        private void ApplyExpenses(IList<ChargeDto> charges, IList<ExpenseDto> expenses)
        {
            expenses = expenses.OrderBy(e => e.Date).ToList();

            foreach (var expense in expenses)
            {
                // Activity uses strict bounds, so an expense exactly on a charge's start or finish
                // date doesn't draw from it.
                var activeCharges = ActiveChargesForDate(charges, expense.Date).OrderBy(c => c.FinishDate).ToArray();

                // Whatever an expense can't cover is dropped; charges never go below zero.
                for (var i = 0; expense.Amount > 0 && i < activeCharges.Length; i++)
                {
                    var charge = activeCharges[i];
                    if (charge.Amount >= expense.Amount)
                    {
                        charge.Amount -= expense.Amount;
                        expense.Amount = 0;
                    }
                    else
                    {
                        expense.Amount -= charge.Amount;
                        charge.Amount = 0;
                    }
                }
            }
        }

        private List<ChargeDto> ActiveChargesForDate(IList<ChargeDto> charges, DateTime date)
        {
            return charges.Where(c => c.StartDate < date && c.FinishDate > date).ToList();
        }

        private class BonusDtoSet
        {
            public List<ChargeDto> Charges { get; set; }
            public List<ExpenseDto> Expenses { get; set; }
        }
    }
}
