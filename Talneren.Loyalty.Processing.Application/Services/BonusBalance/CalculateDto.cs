/*
 * Base class giving charges and expenses an assembly-internal calculation flag.
 */
namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    public class CalculateDto
    {
        internal bool IsInvolvedInCalculate { get; set; }
    }
}
