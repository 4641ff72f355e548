/*
 * Computes the bonus amount left at a date by spending expenses against charges that are active,
 * meaning started before and finishing after each expense date. CalculateBalance finds the first
 * charge active at the date, steps back to a starting charge, replays the later expenses against
 * the charges, and sums what remains on charges active at the date. Expenses go to the
 * earliest-finishing active charges first. The charge and expense objects passed in have their
 * Amount changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.BonusBalance
{
    public class CalculateBonusBalanceService : ICalculateBonusBalanceService
    {
        public double CalculateBalance(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date)
        {
            int firstActiveChargeIndexForDate = FindFirstActiveChargeIndexForDate(charges, date);
            // If no charge is active at the date, the balance is 0 and no expense is applied.
            if (firstActiveChargeIndexForDate == -1)
            {
                return 0;
            }
            int startChargeIndex = FindStartChargeIndex(firstActiveChargeIndexForDate, charges, expenses);
            return CalculateFromStartCharge(startChargeIndex, date, charges, expenses);
        }

        private int FindStartChargeIndex(int currentChargeIndex,
            IList<ChargeDto> charges,
            IList<ExpenseDto> expenses)
        {
            var date = charges[currentChargeIndex].StartDate;
            var chargeIndex = currentChargeIndex;
            // Each pass moves to the first charge active at the previous start date, so start
            // dates strictly decrease and the loop ends when no earlier charge overlaps.
            while (chargeIndex != -1)
            {
                chargeIndex = FindFirstActiveChargeIndexForDate(charges, date);
                if (chargeIndex != -1)
                {
                    currentChargeIndex = chargeIndex;
                    date = charges[currentChargeIndex].StartDate;
                    // Stops early once no expense is dated after the newly reached start.
                    if (expenses.FirstOrDefault(e => e.Date > date) == null)
                    {
                        return currentChargeIndex;
                    }
                }
            }
            return currentChargeIndex;
        }

        private double CalculateFromStartCharge(int startChargeIndex, DateTime date,
            IList<ChargeDto> charges, IList<ExpenseDto> expenses)
        {
            var startChargeDate = charges[startChargeIndex].StartDate;
            if (startChargeIndex > 0)
            {
                // Keeps the charge just before the start; for example, start index 3 keeps charges
                // from index 2 onward.
                charges = charges.Skip(startChargeIndex - 1).ToList();
            }

            // Expenses on or before the start charge's start date are not applied.
            var startExpense = expenses.Where(e => e.Date > startChargeDate).ToList();
            ApplyExpenses(charges, startExpense);

            return ActiveChargesForDate(charges, date).Sum(c => c.Amount);
        }

        private void ApplyExpenses(IList<ChargeDto> charges, IList<ExpenseDto> expenses)
        {
            foreach (var expense in expenses)
            {
                // Example: an expense of 70 against active charges of 50 (finishing first) and 40
                // leaves them at 0 and 20. Any part of an expense that the active charges cannot
                // cover stays on the expense.
                foreach (var activeCharge in ActiveChargesForDate(charges, expense.Date).OrderBy(c => c.FinishDate).ToArray())
                {
                    if (activeCharge.Amount >= expense.Amount)
                    {
                        activeCharge.Amount -= expense.Amount;
                        expense.Amount = 0;
                        break;
                    }
                    expense.Amount -= activeCharge.Amount;
                    activeCharge.Amount = 0;
                }
            }
        }

        private ChargeDto[] ActiveChargesForDate(IList<ChargeDto> charges, DateTime date)
        {
            // Both bounds are exclusive, so a charge is not active at its exact start or finish.
            return charges.Where(c => c.StartDate < date && c.FinishDate > date).ToArray();
        }

        /// <summary>
        /// Returns the lowest active index or -1; with a start-ordered list this is the
        /// earliest-starting active charge.
        /// </summary>
        private int FindFirstActiveChargeIndexForDate(IList<ChargeDto> charges, DateTime date)
        {
            var index = -1;
            for (int i = 0; i < charges.Count; i++)
            {
                if (charges[i].StartDate < date && charges[i].FinishDate > date)
                {
                    return i;
                }
            }
            return index;
        }
    }

    public class ChargeDto
    {
        public double Amount { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime FinishDate { get; set; }
    }

    public class ExpenseDto
    {
        public double Amount { get; set; }

        public DateTime Date { get; set; }
    }
}
