/*
 * Lists discount sources for a purchase: a promotion or spent bonuses.
 */
namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public enum DiscountType { 
        Promotion,
        SpentBonus
    }
}
