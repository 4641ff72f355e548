/*
 * Computes the spendable bonus balance at a date from charges and expenses. Only records dated
 * strictly before that date count. It collects every charge and expense linked to the charges
 * still active at the date. It then applies expenses in date order against the charges that expire
 * first. Finally it sums what remains on the active charges. The input DTOs are changed in place:
 * Amount values are reduced and IsInvolvedInCalculate flags are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    public class CalculateBonusBalanceService : ICalculateBonusBalanceService
    {

        public double CalculateBalance(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date)
        {
            // ToList makes new lists of the same charge objects, so later changes reach the
            // caller's instances.
            charges = charges.Where(c => c.StartDate < date).OrderBy(c => c.StartDate).ToList();
            expenses = expenses.Where(c => c.Date < date).OrderBy(c => c.Date).ToList();
            // Example: charge A has 100 on days 0–60 and charge B has 50 on days 30–150. Expense X
            // takes 120 on day 45. The date is day 90. B is active and X falls in B's period,
            // which pulls in A. X empties A, leaving 20, and B drops to 30. The result is 30.
            var bonuses = FindAllInvolvedBonuses(charges, expenses, date);
            ApplyExpenses(bonuses.Charges, bonuses.Expenses);
            return ActiveChargesForDate(bonuses.Charges, date).Sum(c => c.Amount);
        }
        private class BonusDtoSet
        {
            public List<ChargeDto> Charges { get; set; }
            public List<ExpenseDto> Expenses { get; set; }
        }
        private BonusDtoSet FindAllInvolvedBonuses(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date)
        {
            var notEmptyCharges = ActiveChargesForDate(charges, date);
            SetInvolveInCalculate(notEmptyCharges);

            var notEmptyExpenses = new List<ExpenseDto>(10);
            // Count is read on every pass, so charges appended inside the loop are also processed,
            // and the search spreads through every linked charge. The flags keep each item from
            // being added twice.
            for (int index = 0; index < notEmptyCharges.Count; index++)
            {
                var charge = notEmptyCharges[index];
                var expensesInPeriod = expenses.Where(e => e.Date > charge.StartDate && e.Date < charge.FinishDate && !e.IsInvolvedInCalculate).ToList();
                notEmptyExpenses.AddRange(expensesInPeriod);
                SetInvolveInCalculate(expensesInPeriod);
                foreach (var expense in expensesInPeriod)
                {
                    var chargesInExpense = charges.Where(c => c.StartDate < expense.Date && c.FinishDate > expense.Date && !c.IsInvolvedInCalculate).ToList();
                    notEmptyCharges.AddRange(chargesInExpense);
                    SetInvolveInCalculate(chargesInExpense);
                }
            }

            return new BonusDtoSet()
            {
                Charges = notEmptyCharges,
                Expenses = notEmptyExpenses
            };
        }

        private static void SetInvolveInCalculate(IEnumerable<CalculateDto> items)
        {
            foreach (var c in items)
                c.IsInvolvedInCalculate = true;
        }

        private void ApplyExpenses(IList<ChargeDto> charges, IList<ExpenseDto> expenses)
        {
            expenses = expenses.OrderBy(e => e.Date).ToList();
            foreach (var expense in expenses)
            {
                var chargesForDate = ActiveChargesForDate(charges, expense.Date).OrderBy(c => c.FinishDate).ToArray();
                // Any part of an expense larger than all active charges is left unapplied.
                for (int index = 0; expense.Amount > 0 && index < chargesForDate.Length; index++)
                {
                    var charge = chargesForDate[index];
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

        /// <summary>
        /// Both bounds are strict, so a charge is inactive exactly at its start or finish instant.
        /// </summary>
        private static List<ChargeDto> ActiveChargesForDate(IList<ChargeDto> charges, DateTime date) =>
            charges.Where(c => c.StartDate < date && c.FinishDate > date).ToList();
    }
}
