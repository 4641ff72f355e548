/*
 * Mutable value pair of a discount amount and an integer index.
 */
namespace Talneren.Loyalty.Processing.Domain.Services
{
    public struct AvailableDiscountWithIndex
    {
        public double AvailableDiscount { get; set; }
        public int Index { get; set; }
    }
}
