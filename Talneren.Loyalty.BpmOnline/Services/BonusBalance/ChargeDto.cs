/*
 * A bonus charge whose amount counts only strictly between its start and finish dates.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class ChargeDto : CalculateDto
	{
		public double Amount { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime FinishDate { get; set; }
	}
}
