/*
 * Lists payment types, and Bonuses aliases Bonus at value 2, so GiftCard follows at 3.
 */
namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public enum PaymentType
    {
        Cash,
        CreditCard,
        Bonus,
        Bonuses = Bonus,
        GiftCard,
        PromoGiftCard,
        PaymentOrder
    }
}
