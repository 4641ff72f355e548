/*
 * A dated bonus spend whose Amount is reduced as charges cover it.
 */
using System;

namespace Talneren.Loyalty.Processing.Application.Queries.BonusBalance
{
    public class ExpenseDto : CalculateDto
    {
        public double Amount { get; set; }
        public DateTime Date { get; set; }
    }
}
