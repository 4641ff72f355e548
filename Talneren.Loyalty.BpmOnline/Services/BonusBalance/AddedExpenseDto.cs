/*
 * Carries one bonus write-off to record: amount, date, and the purchase, contact, source and bonus
 * type identifiers.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class AddedExpenseDto
	{
		public double Amount { get; set; }
		public DateTime Date { get; set; }
		public Guid PurchaseId { get; set; }
		public Guid ContactId { get; set; }
		public Guid SourceId { get; set; }
		public Guid TypeId { get; set; }
	}
}
