/*
 * A bonus spend, whose Amount the balance calculation reduces while applying it.
 */
using System;

namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    public class ExpenseDto : CalculateDto
    {
        public double Amount { get; set; }
        public DateTime Date { get; set; }
        public Guid TypeId { get; set; }

    }
}
