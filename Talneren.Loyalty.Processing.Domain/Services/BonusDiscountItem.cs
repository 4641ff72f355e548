/*
 * Mutable value type grouping two double discount amounts with an integer product index;
 * assignment copies every field.
 */
namespace Talneren.Loyalty.Processing.Domain.Services
{
    public struct BonusDiscountItem
    {
        public double BonusDiscount { get; set; }
        public double MaxAvailableBonusDiscount { get; set; }
        public int ProductIndex { get; set; }
    }
}
