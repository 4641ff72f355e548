/*
 * Holds a minimum and maximum bonus percentage as two settable integers.
 */
namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class AllowBonusPercents
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public AllowBonusPercents()
        {}
    }
}
