/*
 * Pairs an available bonus balance with a total bonus balance figure.
 */
namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class BonusBalanceDto
	{
		public double BonusBalance { get; set; }
		public double TotalBonusBalance { get; set; }
	}
}
