/*
 * Holds a maximum and minimum bonus amount; no logic.
 */
namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class AllowBonusAmount
    {
        public double Max { get; set; }
        public double Min { get; set; }
    }
}
