/*
 * Adds an amount and a date to the members inherited from CalculateDto.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
    public class ExpenseDto : CalculateDto
    {
        public double Amount { get; set; }
        public DateTime Date { get; set; }
    }
}
