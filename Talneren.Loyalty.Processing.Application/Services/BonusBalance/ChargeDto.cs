/*
 * A bonus accrual, counted only strictly between StartDate and FinishDate.
 */
using System;

namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    public class ChargeDto : CalculateDto
    {
        public double Amount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public Guid TypeId { get; set; }
    }
}
