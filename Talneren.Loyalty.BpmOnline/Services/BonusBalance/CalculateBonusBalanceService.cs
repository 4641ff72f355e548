/*
 * Computes the bonus balance available at a given moment from the charges and expenses of one
 * contact. CalculateBalance keeps only items dated before that moment. It collects the chain of
 * expenses and charges linked to the charges active then, lets each expense use up the overlapping
 * charges that expire soonest, and sums what is left of the active charges. The passed DTOs are
 * changed in place: amounts are reduced and involvement flags are set, so each call needs fresh
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public static class CalculateBonusBalanceService
	{
		/// <summary>
		/// Метод для определения доступного баланса пользователя
		/// </summary>
		/// <param name="charges">Все начисления бонусов пользователя</param>
		/// <param name="expenses">Все списания бонусов пользователя</param>
		/// <param name="date">Дата</param>
		public static double CalculateBalance(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date) {
			charges = charges.Where(c => c.StartDate < date).OrderBy(c => c.StartDate).ToList();
			expenses = expenses.Where(c => c.Date < date).OrderBy(c => c.Date).ToList();
			var bonusSet = FindAllInvolvedBonuses(charges, expenses, date);
			ApplyExpenses(bonusSet.Charges, bonusSet.Expenses);
			// Example: charge A of 100 (Jan 1 to Mar 1), charge B of 50 (Feb 1 to Apr 1), an
			// expense of 120 on Feb 15, and the date Feb 20. A finishes first, so it drops to 0
			// with 20 still owed, B drops to 30, and the result is 30.
			return ActiveChargesForDate(bonusSet.Charges, date).Sum(c => c.Amount);
		}

		/// <summary>
		/// Поиск участников договорено расчета 
		/// </summary>
		private static BonusDtoSet FindAllInvolvedBonuses(
			IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date) {
			var chargesToCalculate = ActiveChargesForDate(charges, date);
			SetInvolveInCalculate(chargesToCalculate);
			var expensesInvolvedToCalculate = new List<ExpenseDto>(10);
			// The loop reads Count on each pass, so the charges appended below are visited too.
			// The flags stop any item from being added twice, which is what lets the loop end.
			for (var i = 0; i < chargesToCalculate.Count; i++) {
				var charge = chargesToCalculate[i];
				var involvedExpenses =
					expenses.Where(e => e.Date > charge.StartDate && e.Date < charge.FinishDate && !e.IsInvolvedInCalculate)
						.ToList();
				expensesInvolvedToCalculate.AddRange(involvedExpenses);
				SetInvolveInCalculate(involvedExpenses);
				foreach (var expense in involvedExpenses) {
					var involvedCharges = charges
						.Where(c => c.StartDate < expense.Date && c.FinishDate > expense.Date && !c.IsInvolvedInCalculate)
						.ToList();
					chargesToCalculate.AddRange(involvedCharges);
					SetInvolveInCalculate(involvedCharges);
				}
			}

			return new BonusDtoSet {Charges = chargesToCalculate, Expenses = expensesInvolvedToCalculate};
		}
		
		private static void SetInvolveInCalculate(IEnumerable<CalculateDto> items) {
			foreach (var charge in items) {
				charge.IsInvolvedInCalculate = true;
			}
		}
		
		private static void ApplyExpenses(IList<ChargeDto> charges, IList<ExpenseDto> expenses) {
			expenses = expenses.OrderBy(e => e.Date).ToList();
			foreach (var expense in expenses) {
				var chargesByExpense = ActiveChargesForDate(charges, expense.Date).OrderBy(c => c.FinishDate).ToArray();
				// Charges are drained from the earliest finish date onward. Any part of an expense
				// left after every overlapping charge reaches zero is dropped, not carried to
				// other charges.
				for (var i = 0; expense.Amount > 0 && i < chargesByExpense.Length; i++) {
					var charge = chargesByExpense[i];
					if (charge.Amount >= expense.Amount) {
						charge.Amount -= expense.Amount;
						expense.Amount = 0;
					} else {
						expense.Amount -= charge.Amount;
						charge.Amount = 0;
					}
				}
			}
		}
		
		private static List<ChargeDto> ActiveChargesForDate(IList<ChargeDto> charges, DateTime date) {
			// Both bounds are strict, so a charge is not active at the exact instant of its start
			// or finish.
			return charges.Where(c => c.StartDate < date && c.FinishDate > date).ToList();
		}

		private class BonusDtoSet
		{
			public List<ChargeDto> Charges { get; set; }
			public List<ExpenseDto> Expenses { get; set; }
		}
	}
}
