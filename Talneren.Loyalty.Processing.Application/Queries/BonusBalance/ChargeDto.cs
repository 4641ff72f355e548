/*
 * A bonus credit usable strictly between StartDate and FinishDate; Amount shrinks as expenses
 * spend it.
 */
using System;

namespace Talneren.Loyalty.Processing.Application.Queries.BonusBalance
{
    public class ChargeDto : CalculateDto
    {
        public double Amount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
    }
}
