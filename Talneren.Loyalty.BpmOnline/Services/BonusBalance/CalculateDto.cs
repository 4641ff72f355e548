/*
 * Base for charges and expenses: a flag marks items already pulled into a balance calculation.
 */
namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class CalculateDto
	{
		internal bool IsInvolvedInCalculate { get; set; }
	}
}
