/*
 * Groups the bonus charges and expenses of one contact for one bonus type, as BonusMovementStorage
 * builds them.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class BonusMovementDto
	{
		public List<ChargeDto> Charges { get; set; }
		public List<ExpenseDto> Expenses { get; set; }
		public Guid ContactId { get; set; }
		public Guid TypeId { get; set; }
	}
}
