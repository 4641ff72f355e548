/*
 * Computes the spendable bonus amount at a date by replaying expenses against the charges they
 * could have drawn from. It gathers the charges and expenses linked to charges still active,
 * drains each expense from the soonest-finishing charges, and sums what is left on the active
 * ones. The ChargeDto and ExpenseDto objects passed in are changed in place: amounts drop, and
 * involvement flags are set and never cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Application.Services.BonusBalance
{
	public class CalculateBonusBalanceService : ICalculateBonusBalanceService
	{
		public double CalculateBalance(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date)
		{
			charges = charges.Where(c => c.StartDate < date)
				.OrderBy(c => c.StartDate).ToList();
			expenses = expenses.Where(c => c.Date < date)
				.OrderBy(c => c.Date).ToList();

			var bonuses = FindAllInvolvedBonuses(charges, expenses, date);

			ApplyExpenses(bonuses.Charges, bonuses.Expenses);
			return ActiveChargesForDate(bonuses.Charges, date).Sum(c => c.Amount);
		}

		/// <summary>
		/// Grows the set from the charges active at the date. Each charge pulls in unflagged
		/// expenses strictly inside its window, and each such expense pulls in unflagged charges
		/// active on its date. The index loop then visits those added charges too.
		/// </summary>
		private BonusDtoSet FindAllInvolvedBonuses(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date)
		{
			var involvedCharges = ActiveChargesForDate(charges, date);
			SetInvolveInCalculate(involvedCharges);

			var involvedExpenses = new List<ExpenseDto>(10);
			for (int i = 0; i < involvedCharges.Count; i++)
			{
				var charge = involvedCharges[i];
				var chargeExpenses = expenses.Where(e =>
					e.Date > charge.StartDate && e.Date < charge.FinishDate &&
					!e.IsInvolvedInCalculate).ToList();

				involvedExpenses.AddRange(chargeExpenses);
				SetInvolveInCalculate(involvedExpenses);

				foreach (var expense in chargeExpenses)
				{
					var expenseCharges = charges.Where(c =>
							c.StartDate < expense.Date && c.FinishDate > expense.Date && !c.IsInvolvedInCalculate)
						.ToList();
					involvedCharges.AddRange(expenseCharges);
					SetInvolveInCalculate(involvedCharges);
				}
			}

			return new BonusDtoSet { Charges = involvedCharges, Expenses = involvedExpenses };
		}

		private class BonusDtoSet
			{
				public List<ChargeDto> Charges { get; set; }
				public List<ExpenseDto> Expenses { get; set; }
			}

			private void SetInvolveInCalculate(IEnumerable<CalculateDto> charges)
			{
				foreach (var charge in charges)
				{
					charge.IsInvolvedInCalculate = true;
				}
			}

			private void ApplyExpenses(IList<ChargeDto> charges, IList<ExpenseDto> expenses)
			{
				expenses = expenses.OrderBy(e => e.Date).ToList();
				
				foreach (var expense in expenses)
				{
					// Soonest-finishing charges pay first. With A 100 ending Feb 1 and B 50 ending
					// Mar 1, an 80 expense on Jan 20 leaves A 20 and B 50, so the balance on Feb
					// 15 is 50. Any part no charge can cover stays on the expense.
					var activeCharges = ActiveChargesForDate(charges, expense.Date).OrderBy(c => c.FinishDate).ToArray();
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
				// Both bounds are strict.
				return charges.Where(c => c.StartDate < date && c.FinishDate > date).ToList();
			}
		}

		public class CalculateDto
		{
			internal bool IsInvolvedInCalculate { get; set; }
		}

		public class ChargeDto : CalculateDto
		{
			public double Amount { get; set; }
			public DateTime StartDate { get; set; }
			public DateTime FinishDate { get; set; }
			public Guid TypeId { get; set; }
		}

		public class ExpenseDto : CalculateDto
		{
			public double Amount { get; set; }
			public DateTime Date { get; set; }
			public Guid TypeId { get; set; }
		}
}
