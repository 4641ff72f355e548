/*
 * Plain data holder carrying two settable double-valued bonus balance figures.
 */
namespace Talneren.Loyalty.Processing.Application.Queries.BonusBalance
{
  public class BonusBalanceResultDto
  {
    public double BonusBalance { get; set; }

    public double TotalBonusBalance { get; set; }
  }
}
