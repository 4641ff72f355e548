/*
 * Discount source: a promotion or spent bonuses.
 */
namespace Talneren.Loyalty.Processing.Domain.Services
{
    public enum DiscountType
    {
        Promotion = 0,
        SpentBonus = 1
    }
}
