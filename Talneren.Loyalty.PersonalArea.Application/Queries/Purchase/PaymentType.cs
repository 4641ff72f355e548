/*
 * Purchase payment methods with explicit values 0 to 5, so reordering the members does not change
 * any value.
 */
namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    public enum PaymentType
    {
        Cash = 0,
        CreditCard = 1,
        Bonus = 2,
        GiftCard = 3,
        PromoGiftCard = 4,
        PaymentOrder = 5
    }
}
