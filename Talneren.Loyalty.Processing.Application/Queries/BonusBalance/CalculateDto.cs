/*
 * Base for charge and expense DTOs, carrying the calculation's visited flag.
 */
namespace Talneren.Loyalty.Processing.Application.Queries.BonusBalance
{
    public class CalculateDto
    {
        internal bool IsInvolvedInCalculate { get; set; }
    }
}
